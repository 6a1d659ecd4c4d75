/*
 * Dispatches AJAX requests that name an action in the WMAjaxMessage request parameter. Handle
 * clears the response, runs the matching action, and writes one JSON envelope: result Success with
 * a string value, or result Error with a code and message. It then ends the response. Each action
 * reads its inputs through UrlParam and, except DoLogin, calls the services client held by the
 * current AppSession, turning a non-Success result code into an exception. DoLogin must run first
 * in a session, since the other actions need the client session it creates. GetParamTable and
 * UpdateParamTable also reshape grid data through that session's per-user column settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using Lansaren.WorldModeler.Services.Client;
using Lansaren.WorldModeler.Services.Client.SOAP;
using WMServicesClient = Lansaren.WorldModeler.Services.Client.WMServicesClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Lansaren.WorldModeler.Web.Lib
{
    public static class MessageHandler
    {
        /// <summary>
        /// Services client of the current session; throws WM000086 when there is no client session,
        /// as with the empty session AppSession.Current falls back to before login.
        /// </summary>
        private static WMServicesClient _WM
        {
            get
            {
                if (AppSession.Current == null || AppSession.Current.ClientSession == null)
                    ErrorCode.ThrowException("WM000086");
                return AppSession.Current.ClientSession.ServiceClient as WMServicesClient;
            }
        }
        /// <summary>
        /// Returns the value of a request parameter, which the framework has already URL-decoded.
        /// </summary>
        private static string UrlParam(string key)
        {
            return Params[key];
        }
        /// <summary>
        /// Request.Params merges query string, form fields, cookies and server variables, so
        /// actions take inputs from GET or POST, and a missing key reads as null.
        /// </summary>
        private static NameValueCollection Params
        {
            get
            {
                return HttpContext.Current.Request.Params;
            }
        }
        public static bool IsMessage
        {
            get
            {
                // True when WMAjaxMessage is present and non-empty; pages use this to tell AJAX
                // calls from normal loads.
                return !string.IsNullOrEmpty(UrlParam("WMAjaxMessage"));
            }
        }
        /// <summary>
        /// With msgFilter set, only that message is dispatched; any other message skips the switch
        /// and still gets a Success reply with an empty value.
        /// </summary>
        public static void Handle(string msgFilter = null)
        {
            HttpResponse res = HttpContext.Current.Response;
            try
            {
                string value = "";
                // Discards output the page has already buffered, so the reply holds only the JSON
                // envelope.
                res.Clear();
                string wmAjaxMessage = UrlParam("WMAjaxMessage");
                if (string.IsNullOrEmpty(wmAjaxMessage))
                    throw WMErrors.Exception(14);
                //Enable filtering:
                if (string.IsNullOrEmpty(msgFilter) || wmAjaxMessage == msgFilter)
                {
                    switch (wmAjaxMessage)
                    {
                        case "DoLogin":
                            value = DoLogin();
                            break;
                        case "LoadModel":
                            value = LoadModel();
                            break;
                        case "SaveModel":
                            value = SaveModel();
                            break;
                        case "InitializeInstance":
                            value = InitializeInstance();
                            break;
                        case "GetFormHTML":
                            value = GetFormHTML();
                            break;
                        case "TestDataSource":
                            value = TestDataSource();
                            break;
                        case "GetParamTable":
                            value = GetParamTable();
                            break;
                        case "UpdateParamTable":
                            value = UpdateParamTable();
                            break;
                        case "TestRate":
                            value = TestRate();
                            break;
                        default:
                            // An unknown name becomes message 5, for example "Unknown AJAX action
                            // request 'Foo'."
                            throw WMErrors.Exception(5, wmAjaxMessage);
                    }
                }
                    // value is always serialized as a JSON string, so an action that returns JSON
                    // text arrives as a quoted string that the client must parse again.
                    res.Write("{\"result\":\"Success\",\"value\":" + JsonConvert.SerializeObject(value) + "}");
            }
            catch (Exception ex)
            {
                    // The inner exception's message, when present, is appended to the outer one;
                    // the code comes from ErrorCode.GetCodeFromException.
                    res.Write("{\"result\":\"Error\",\n\"code\":\"" + ErrorCode.GetCodeFromException(ex) + "\",\n\"message\":" 
                     + JsonConvert.SerializeObject(ex.Message + (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message) ? "\nFurther Information: " + ex.InnerException.Message : "")) + "}");
            }
            // Runs after either reply, so no page markup follows the JSON.
            res.End();
        }

        private static string DoLogin()
        {
            // AppSession.Create throws when the credential check or the model load fails, which
            // produces the Error reply; on success it stores the session and sets a non-persistent
            // auth cookie.
            AppSession.Create(UrlParam("UserName"), UrlParam("Password"));
            // For this format SessionInfo already returns JSON with the keys userid, username,
            // fullname, usertype and appmodeltoken. Serializing it here yields a JSON string
            // literal, which Handle quotes once more.
            return JsonConvert.SerializeObject(AppSession.Current.SessionInfo("json,lower"));
        }

        /// <summary>
        /// This and the actions below share one pattern: call the service, turn a non-Success code
        /// into an exception, and return the value text unchanged.
        /// </summary>
        private static string SaveModel()
        {
            ServiceResult result = _WM.SaveModel(UrlParam("model"));
            if (result.Code != WMErrors.Success)
                throw new Exception("Error " + result.Code + ". " + result.Message);
            return result.Value;
        }

        private static string LoadModel()
        {
            ServiceResult result = _WM.LoadModel(UrlParam("model"), UrlParam("repository"));
            if (result.Code != WMErrors.Success)
                throw new Exception("Error " + result.Code + ". " + result.Message);
            return result.Value;
        }
        /// <summary>
        /// Handle AJAX callback to create new model entity instance and get the HTML
        /// for data entry. Return the HTML containing form inputs for all the new
        /// instance’s attributes.
        /// </summary>
        private static string InitializeInstance()
        {
            ServiceResult result = _WM.CreateModelEntity(UrlParam("fqn"), "", UrlParam("transactiondD"), true);
            if (result.Code != WMErrors.Success)
                throw new Exception("Error " + result.Code + ". " + result.Message);
            return result.Value;
        }
        /// <summary>
        /// Creates the HTML for an entity form (editing or reviewing existing data or inserting
        /// a new record) using these parameters:
        /// <br/>Fqn: fully qualified name of entity
        /// <br/>Model: Model name to which Fqn refers (omit for default model)
        /// <br/>Mode: one of the Java constants in the DataEntryMode enum class.
        /// </summary>
        /// <returns></returns>
        private static string GetFormHTML()
        {
            // Arguments go in the service's order: FQN, Model, IdPrefix, Mode, Data, userKey; a
            // missing parameter is passed as null.
            ServiceResult result = _WM.GetFormHTML(UrlParam("FQN"), UrlParam("Model"), 
                UrlParam("IdPrefix"), UrlParam("Mode"), UrlParam("Data"), UrlParam("userKey"));
            if (result.Code != WMErrors.Success)
                throw new Exception("Error " + result.Code + ". " + result.Message);
            return result.Value;
        }

        private static string TestDataSource()
        {
            ServiceResult result = _WM.TestDataSource(UrlParam("DSType"), UrlParam("ConnectData"));
            if (result.Code != WMErrors.Success)
                throw new Exception("Error " + result.Code + ". " + result.Message);
            return result.Value;
        }

        private static string GetParamTable()
        {
            string function = "";
            string gridName = "";
            string tableTitle = "";
            // Maps the tablename parameter to a reader function, to the grid name used for column
            // settings, and to the title put in the reply.
            switch (UrlParam("tablename"))
            {
                case "DISPLAY_PARAMS":
                    function = "DisplayParameterTableReader";
                    gridName = "DisplayParameterTable";
                    tableTitle = "Display Params";
                    break;
                case "DISPLAY_GRID_COLUMN_SETTINGS":
                    function = "UserGridColumnSettingsReader";
                    gridName = "DisplayGridColumnSettings";
                    tableTitle = "Display Grid Column Settings";
                    break;
            }
            // A missing or unrecognized tablename leaves function empty and ends in an Error
            // reply.
            if (function == "")
                throw new Exception("Error: GetParamTable() did not find or did not recognize the value of " +
                    "the tablename parameter: '" + (UrlParam("tablename") ?? "") + "'");

            // The reader gets no arguments and runs in the model and under the user key that the
            // client sends.
            ServiceResult result = _WM.Execute(UrlParam("model"), function, null, UrlParam("userkey"));
            if (result.Code != WMErrors.Success)
                throw new Exception("Error " + result.Code + ". " + result.Message);

            //Format the grid display per user preferences:
            if (AppSession.Current == null)
                ErrorCode.ThrowException("WM000087");
            // FormatGrid hides, renames and retypes columns according to the user's settings for
            // gridName; with no settings for that grid the value is left unchanged.
            AppSession.Current.FormatGrid(result, gridName);
            // Adds a tablename property holding the display title, for example "Display Params",
            // to the returned JSON.
            result.Value = ServiceResultUtils.SetJsonProperty(result.Value, "tablename", tableTitle);
            return result.Value;
        }

        /// <summary>
        /// Take the contents of a grid object and a table.
        /// </summary>
        /// <returns></returns>
        private static string UpdateParamTable()
        {
            string function = "";
            string gridName = "";
            // Same table mapping as GetParamTable, but to the writer functions.
            switch (UrlParam("tablename"))
            {
                case "DISPLAY_PARAMS":
                    function = "DisplayParameterTableWriter";
                    gridName = "DisplayParameterTable";
                    break;
                case "DISPLAY_GRID_COLUMN_SETTINGS":
                    function = "UserGridColumnSettingsWriter";
                    gridName = "DisplayGridColumnSettings";
                    break;
            }
            if (function == "")
                throw new Exception("Error: UpdateParamTable() did not find or did not recognize the value of " +
                    "the tablename parameter: '" + (UrlParam("tablename") ?? "") + "'");

            // tabledata must be one JSON object; malformed text throws and yields an Error reply.
            JObject jObj = JObject.Parse(UrlParam("tabledata"));
            // Converts values back to their stored form according to each column's DATATYPE, so a
            // boolean true becomes "Y"; properties without settings pass through unchanged.
            AppSession.Current.GridToData(jObj, gridName);
            
            //Prepare UpdateListTable params:
            Dictionary <string,object> jDic = new Dictionary<string,object> ();
            jDic.Add("tablename", UrlParam("tablename"));
            // The row is embedded as JSON text, so the args look like
            // {"tablename":"DISPLAY_PARAMS","data":"{\"ID\":...}","keycolumn":"ID"}.
            jDic.Add("data", JsonConvert.SerializeObject(jObj));
            jDic.Add("keycolumn", "ID");
            string jDicString = JsonConvert.SerializeObject(jDic);
            
            ServiceResult result = _WM.Execute(UrlParam("model"),
                function, jDicString, UrlParam("userkey"));
            
            if (result.Code != WMErrors.Success)
                throw new Exception("Error " + result.Code + ". " + result.Message);
            return result.Value;
        }


        private static string TestRate()
        {
            // Runs the model's Rate function with the raw args text from the request.
            ServiceResult result = _WM.Execute(UrlParam("model"), "Rate", UrlParam("args"), UrlParam("userkey"));
            if (result.Code != WMErrors.Success)
                throw new Exception("Error " + result.Code + ". " + result.Message);
            return result.Value;
        }
    }
}
