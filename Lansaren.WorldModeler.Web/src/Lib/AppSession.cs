using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using Lansaren.WorldModeler.Services.Client;
using Lansaren.WorldModeler.Services.Client.SOAP;
using WMServicesClient = Lansaren.WorldModeler.Services.Client.WMServicesClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

//ASP.NET session variable references are stored in _WM_APP_SESSION
//Use: AppSession.Current Static property to take advantage of these references.

namespace Lansaren.WorldModeler.Web.Lib
{
    public class AppSession
    {
        public ClientSession ClientSession { get {return _ClientSession;} }
        private ClientSession _ClientSession = null; //WMClientSession
        private string _AppModelToken = null;
        private DataTable _User = null;
        public DataRow User
        {
            get
            {
                if (_User != null && _User.Rows.Count > 0)
                    return _User.Rows[0];
                else
                    return null;
            }
        }
        private DataTable _GridColumnSettings = null;
        //Hide the default constructor so no one instantiates AppSession without calling Create.
        private AppSession()
        {
            //Create a "NullSession"
            _AppModelToken = "";
            _User = new DataTable("NullAppSession");
            _User.Columns.Add("ID");
            _User.Columns.Add("USER_NAME");
            _User.Columns.Add("FULL_NAME");
            _User.Columns.Add("USER_TYPE");
            _User.Columns.Add("APP_MODEL_TOKEN");
            DataRow row = _User.NewRow();
            row["ID"] = "";
            row["USER_NAME"] = "";
            row["FULL_NAME"] = "";
            row["USER_TYPE"] = "";
            row["APP_MODEL_TOKEN"] = "";
            _User.Rows.Add(row);
        }

        private AppSession(string userName, string password)
        {
            //Force app to load WMServicesClient
            string typeName = typeof(WMServicesClient).FullName;
            if (!WMServicesClientFactory.IsRegistered(typeName))
                WMServicesClientFactory.RegisterType(typeName, WMServicesClient.Create);
            //Create Client Session
            _ClientSession = new ClientSession(typeName, userName, password, userKey: null, 
                clientType:WMServicesCallProtocol.SOAP);
            WMServicesClient wmClient = _ClientSession.ServiceClient as WMServicesClient;
            //Test user credentials to see if login was successful:
            ServiceResult result = wmClient.GetTokenUser(null, null);
            if (result.Code != WMErrors.Success)
                throw new Exception("ERROR: (Error code " + result.Code + "): " + result.Message);
            //Initialize User (and other data table) - formerly UserStore object
            _User = ServiceResultUtils.ReadTableValue(result);

            //Initialize other start-up stuff:
            //  Load App Model (or what ever is determined to be main content to be worked with)
            string appModelProviderCfg = ConfigurationManager.AppSettings["AppModelProvider"];
            string appModelSourceCfg = ConfigurationManager.AppSettings["AppModelSource"];
            if(string.IsNullOrEmpty(appModelProviderCfg)) appModelProviderCfg = "XML";
            if (string.IsNullOrEmpty(appModelSourceCfg)) appModelSourceCfg = "WMAppModel.wmx";
            result = wmClient.LoadModel("WM APP Basic Framework", "WMCORE");
            if (result.Code != WMErrors.Success)
                ErrorCode.ThrowException(result.Code, null, null, result.Message);
            _AppModelToken = result.Value;

            //Set user grid display settings
            result = wmClient.Execute(_AppModelToken, "UserGridColumnSettingsReader",
                "{\"@UserID\": \"" + User["ID"] + "\"}"
                );
            if (result.Code != WMErrors.Success)
                throw new Exception("Error " + result.Code + ". " + result.Message);
            _GridColumnSettings = ServiceResultUtils.ReadTableValue(result);
        }
        private static readonly AppSession _NullAppSession = new AppSession();

        /// <summary>
        /// Adjusts formatting characteristics of the function result.value data
        /// based on user display preferences.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="gridName"></param>
        public void FormatGrid(ServiceResult result, string gridName)
        {
            if (_GridColumnSettings == null) return;
            System.Data.DataRow[] formatInstructions =
                _GridColumnSettings.Select("GRIDNAME " + (gridName == null ? "is null" : "= '" + gridName.Replace("'", "''") + "'"));
            if (formatInstructions == null || formatInstructions.Length == 0)
                return;
            Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(result.Value);
            JArray cols = dic["columns"] as JArray;
            JArray rows = dic["data"] as JArray;
            //Walk through the dynaGrid schema ('columns') for settings to be changed:
            for (int i = cols.Count - 1; i >= 0; i--)
            {
                JObject col = cols[i] as JObject;
                //Column names MUST be lower case and MUST NOT INCLUDE the "data.".
                string colName = col["name"].Value<string>();
                DataRow r = formatInstructions.Where(row => (row["COLUMNNAME"] as string) == colName).SingleOrDefault();
                if (r == null) continue;
                if (WMTypes.ToBool(r["HIDDEN"] ?? false))//ToBool's param cannot be null
                {
                    cols.Remove(col);
                    continue;
                }
                if (r["DISPLAYNAME"] != null)
                    WMTypes.SetJObjProperty(col, "name", r["DISPLAYNAME"]);
                if(WMTypes.ToBool(r["EDITABLE"] ?? false))
                    WMTypes.SetJObjProperty(col, "editable", true, "boolean");
                if(!string.IsNullOrEmpty(r["EDITOR"] as string))
                    WMTypes.SetJObjProperty(col, "editor", r["EDITOR"], "objectref");
                if(!string.IsNullOrEmpty(r["FORMATTER"] as string))
                    WMTypes.SetJObjProperty(col, "formatter", r["FORMATTER"], "objectref");
                if (r["DATATYPE"] != null)
                    switch(r["DATATYPE"] as string)
                    {
                        case "bool":
                        case "boolean":
                            foreach (JObject row in rows)
                                WMTypes.SetJObjProperty(row, colName, row[colName], "boolean");
                            break;
                        default:
                            break;
                    }
            }
            result.Value = JsonConvert.SerializeObject(dic);
        }

        /// <summary>
        /// jRow contains a list of varied data data from a formatted edit grid; method attempts
        /// to update jRow's attributes to reflect data back to them format of the database.
        /// <br/>
        /// NOTE: jRow is changed in place when possible as a return value because
        /// of the snake's nest of conversions required to change data type of
        /// values in a JSON property - especially nested properties.
        /// </summary>
        /// <param name="jRow"></param>
        /// <param name="gridName"></param>
        public void GridToData(JObject jRow, string gridName)
        {
            if (_GridColumnSettings == null) return;
            System.Data.DataRow[] formatInstructions =
                _GridColumnSettings.Select("GRIDNAME " + (gridName == null ? "is null" : "= '" + gridName.Replace("'", "''") + "'"));
            if (formatInstructions == null || formatInstructions.Length == 0)
                return;
            foreach (JProperty j_prop in jRow.Properties())
            {
                DataRow r = formatInstructions.Where(row => (row["COLUMNNAME"] as string) == j_prop.Name).SingleOrDefault();
                if (r == null)
                {
                    //'Data' object had properties that were not part of the grid settings.
                    //We just pass through the result values without modification.
                    continue;
                }
                WMTypes.SetJObjProperty(jRow, j_prop.Name, jRow[j_prop.Name], r["DATATYPE"] as string,
                    stringEncode:true);
            }
        }

        /// <summary>
        /// Returns JSON string containing some current user session data or dictionary
        /// if format=='dictionary'.<br/>
        /// Method ignores format if empty, defaulting to the current standard JSON format
        /// using "camel case" (strictly, first letter of words after the first are capitalized),
        /// eg 'userType'. Format otherwise favors two standards whenever options are encountered:<br/>
        /// <br/>UPPER: (First character upper case followed by lower case except one upper case 
        ///   per camel case word, modified with underbars, eg "USER_TYPE"
        /// <br/>lower: entirely lower case, no underbars, eg "userid"
        /// <br/>firstcap: Same as the default for modified words except the first letter is capitalized,
        ///   eg "UserType"
        ///   
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public object SessionInfo(string format = null)
        {
            if (format != null) format = format.Trim().ToLower();
            if (format == null || format.IndexOf("json") >= 0 || format.IndexOf("dictionary") >= 0)
            {
                string userId = "userId";
                string userName = "userName";
                string fullName = "fullName";
                string userType = "userType";
                string tokenModel = "appModelToken";
                //other formats are not valid in url parameters - special case handling:
                if (format != null)
                {
                    if (format.IndexOf("upper") >= 0)
                    {
                        userId = "USERID";
                        userName = "USERNAME";
                        fullName = "FULLNAME";
                        userType = "USERTYPE";
                        tokenModel = "APPMODELTOKEN";
                    }
                    else if (format.IndexOf("lower") >= 0)
                    {
                        userId = "userid";
                        userName = "username";
                        fullName = "fullname";
                        userType = "usertype";
                        tokenModel = "appmodeltoken";
                    }
                    else if (format.IndexOf("firstcap") >= 0)
                    {
                        userId = "UserId";
                        userName = "UserName";
                        fullName = "FullName";
                        userType = "UserType";
                        tokenModel = "AppModelToken";
                    }
                    
                }
                Dictionary<string, object> d = new Dictionary<string, object>();
                d.Add(userId, User["ID"]);
                d.Add(userName, User["USER_NAME"]);
                d.Add(fullName, User["FULL_NAME"]);
                d.Add(userType, User["USER_TYPE"]);
                d.Add(tokenModel, _AppModelToken);
                if (format == "dictionary")
                    return d;
                else
                    return JsonConvert.SerializeObject(d);
            }
            else
            {
                ErrorCode.ThrowException("WM000075", new string[] { format, "AppSession.SessionInfo()" });
            }
            return null;
        }

        /// <summary>
        /// Method creates a new AppSession object (when user logs in) or returns a reference
        /// to the current AppSession object.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static AppSession Create(string userName, string password)
        {
            AppSession currentSession = new AppSession(userName, password);
            if (HttpContext.Current != null)
                HttpContext.Current.Session["_WM_APP_SESSION"] = currentSession;
            if (currentSession != null)
                FormsAuthentication.SetAuthCookie(userName, false);
            return currentSession;
        }
        /// <summary>
        /// Static method that takes advantage of ASP.NET session cache to track a current "session", ie
        /// a WMServiceClient session associated with a single user.
        /// </summary>
        public static AppSession Current
        {
            get
            {
                AppSession currentSession = null;
                if (HttpContext.Current != null)
                    currentSession = HttpContext.Current.Session["_WM_APP_SESSION"] as AppSession;
                return currentSession ?? _NullAppSession;
            }
        }
    }
}
