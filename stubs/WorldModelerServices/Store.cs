// Stand-in for the WorldModeler and IXRINO services, which this repository does not hold and
// which can't be had: it keeps the users and models of StandInData.json in memory and does the
// work that the clients (AppSession, MessageHandler, IXRINOAjaxHandler, LordeRio) ask of them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Lansaren.WorldModeler;
using Lansaren.WorldModeler.Services.Client;
using Lansaren.WorldModeler.Services.Client.SOAP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WorldModelerServicesStandIn
{
    /// <summary>
    /// Keeps the parsed data file, the signed-in sessions and the loaded model copies in memory,
    /// and answers each service call from them. Load must run first, since every lookup reads
    /// m_Data. Run takes one lock around the token check and the call, so calls made through it
    /// touch the two dictionaries one at a time; a failure becomes its error code (WM000000 when it
    /// has none) and message instead of propagating. Authenticate and LoadModel hand out new GUID
    /// tokens that key m_Sessions and m_Models. Execute works on the loaded deep copy and picks a
    /// table read, a table write or a rating by whether the element has "reads" or "writes". Only
    /// SaveModel copies tables back into m_Data, while RateModel, GetFormHTML and CreateModelEntity
    /// read the stored models directly and take the first match across repositories.
    /// </summary>
    internal static class Store
    {
        private class LoadedModel
        {
            public string Repository, Name;
            public JObject Model;
        }

        private static readonly object m_Lock = new object();
        private static JObject m_Data;
        private static readonly Dictionary<string, JObject> m_Sessions = new Dictionary<string, JObject>();
        private static readonly Dictionary<string, LoadedModel> m_Models = new Dictionary<string, LoadedModel>();

        public static void Load(string path)
        {
            m_Data = JObject.Parse(File.ReadAllText(path));
        }

        /// <summary>
        /// Runs one service call: the token is checked first (unless the call is Authenticate),
        /// and an error becomes the result's code and message.
        /// </summary>
        public static ServiceResult Run(string serviceName, string authToken, string userKey, Func<string> call, bool needsToken = true)
        {
            ServiceResult result = new ServiceResult { ServiceName = serviceName, AuthorizationToken = authToken, UserKey = userKey };
            try
            {
                lock (m_Lock)
                {
                    if (needsToken)
                        UserOf(authToken);
                    result.Value = call();
                }
                result.Code = ErrorCode.Success;
            }
            catch (Exception ex)
            {
                result.Code = ErrorCode.GetCodeFromException(ex) ?? ErrorCode.WM000000;
                result.Message = ex.Message;
            }
            return result;
        }

        private static JObject UserOf(string authToken)
        {
            JObject user = null;
            if (authToken == null || !m_Sessions.TryGetValue(authToken, out user))
                ErrorCode.ThrowException(ErrorCode.WM000003);
            return user;
        }

        public static string Authenticate(string user, string password)
        {
            JObject found = m_Data["users"].Children<JObject>()
                .FirstOrDefault(u => (string)u["USER_NAME"] == user && (string)u["PASSWORD"] == password);
            if (found == null)
                ErrorCode.ThrowException(ErrorCode.WM000001);
            string token = Guid.NewGuid().ToString("N");
            m_Sessions.Add(token, found);
            return token;
        }

        public static string SignOff(string token)
        {
            UserOf(token);
            m_Sessions.Remove(token);
            return token;
        }

        public static string GetTokenUser(string token)
        {
            JObject user = UserOf(token);
            DataTable table = new DataTable("USER");
            foreach (string column in new[] { "ID", "USER_NAME", "FULL_NAME", "USER_TYPE" })
                table.Columns.Add(column);
            table.PrimaryKey = new[] { table.Columns["ID"] };
            table.Rows.Add((string)user["ID"], (string)user["USER_NAME"], (string)user["FULL_NAME"], (string)user["USER_TYPE"]);
            return ServiceResultUtils.TableToXML(table);
        }

        public static string ListRepositories()
        {
            return JsonConvert.SerializeObject(((JObject)m_Data["repositories"]).Properties().Select(p => p.Name));
        }

        public static string ListModels(string repositories)
        {
            JObject all = (JObject)m_Data["repositories"];
            IEnumerable<string> names = repositories == null ? all.Properties().Select(p => p.Name) : repositories.Split(',').Select(r => r.Trim());
            return JsonConvert.SerializeObject(names.Where(r => all[r] != null)
                .SelectMany(r => ((JObject)all[r]).Properties().Select(p => r + "/" + p.Name)));
        }

        public static string LoadModel(string model, string repository)
        {
            JObject stored = repository == null || model == null ? null : m_Data["repositories"][repository]?[model] as JObject;
            if (stored == null)
                ErrorCode.ThrowException(ErrorCode.WM000065, new object[] { model, repository });
            string token = Guid.NewGuid().ToString("N");
            m_Models.Add(token, new LoadedModel { Repository = repository, Name = model, Model = (JObject)stored.DeepClone() });
            return token;
        }

        private static LoadedModel Loaded(string modelToken)
        {
            LoadedModel loaded = null;
            if (modelToken == null || !m_Models.TryGetValue(modelToken, out loaded))
                ErrorCode.ThrowException(ErrorCode.WM000005);
            return loaded;
        }

        /// <summary>
        /// The loaded copy's tables replace those of the model in its repository (in memory).
        /// </summary>
        public static string SaveModel(string modelToken)
        {
            LoadedModel loaded = Loaded(modelToken);
            m_Data["repositories"][loaded.Repository][loaded.Name]["tables"] = loaded.Model["tables"].DeepClone();
            return loaded.Name;
        }

        public static string Execute(string modelToken, string elemFQN, string args)
        {
            JObject model = Loaded(modelToken).Model;
            JObject element = elemFQN == null ? null : model["elements"][elemFQN] as JObject;
            if (element == null)
                ErrorCode.ThrowException(ErrorCode.WM000090, new object[] { elemFQN, "Execute()" });
            if (element["reads"] != null)
                return ReadTable(model, (string)element["reads"], (string)element["userColumn"], args);
            if (element["writes"] != null)
                return WriteTable(model, (string)element["writes"], args);
            return Rate(model, args);
        }

        /// <summary>
        /// The table as {"tablename", "columns", "data"} with lower case column names; a reader
        /// with a user column gives the rows of the "@UserID" in args only.
        /// </summary>
        private static string ReadTable(JObject model, string tableName, string userColumn, string args)
        {
            JObject table = (JObject)model["tables"][tableName];
            IEnumerable<JObject> rows = table["rows"].Children<JObject>();
            string userID = string.IsNullOrEmpty(args) ? null : (string)JObject.Parse(args)["@UserID"];
            if (userColumn != null && userID != null)
                rows = rows.Where(r => (string)r[userColumn] == userID);
            JArray columns = new JArray();
            foreach (JProperty column in ((JObject)table["rows"].First).Properties())
                columns.Add(new JObject(new JProperty("name", column.Name.ToLower()), new JProperty("key", column.Name == (string)table["key"])));
            JArray data = new JArray(rows.Select(r => new JObject(r.Properties().Select(p => new JProperty(p.Name.ToLower(), p.Value)))));
            return new JObject(new JProperty("tablename", tableName), new JProperty("columns", columns), new JProperty("data", data)).ToString(Formatting.None);
        }

        /// <summary>
        /// args is {"tablename", "data", "keycolumn"}: the row whose key matches data's is updated
        /// with data's values, column names compared without case.
        /// </summary>
        private static string WriteTable(JObject model, string tableName, string args)
        {
            JObject update = JObject.Parse(args);
            JObject values = update["data"].Type == JTokenType.String ? JObject.Parse((string)update["data"]) : (JObject)update["data"];
            string keyColumn = (string)update["keycolumn"];
            string key = (string)values.GetValue(keyColumn, StringComparison.OrdinalIgnoreCase);
            JObject row = model["tables"][tableName]["rows"].Children<JObject>()
                .FirstOrDefault(r => (string)r.GetValue(keyColumn, StringComparison.OrdinalIgnoreCase) == key);
            if (row == null)
                ErrorCode.ThrowException(ErrorCode.WM000019);
            foreach (JProperty value in values.Properties())
            {
                JProperty column = row.Properties().FirstOrDefault(p => string.Equals(p.Name, value.Name, StringComparison.OrdinalIgnoreCase));
                if (column != null)
                    column.Value = value.Value.DeepClone();
            }
            return "1";
        }

        /// <summary>
        /// The premium: the model's base rate plus each factor in args times its rate factor.
        /// </summary>
        private static string Rate(JObject model, string args)
        {
            JObject factors = string.IsNullOrEmpty(args) ? null : JObject.Parse(args);
            if (factors == null || !factors.HasValues)
                ErrorCode.ThrowException(ErrorCode.WM000015);
            double premium = (double)model["baseRate"];
            foreach (JProperty factor in factors.Properties())
            {
                if (model["rateFactors"][factor.Name] == null)
                    ErrorCode.ThrowException(ErrorCode.WM000012);
                premium += (double)model["rateFactors"][factor.Name] * (double)factor.Value;
            }
            return premium.ToString("0.00", CultureInfo.InvariantCulture);
        }

        public static string RateModel(string modelName, string args)
        {
            return Rate(FindModel(modelName), args);
        }

        private static JObject FindModel(string modelName)
        {
            JObject model = ((JObject)m_Data["repositories"]).Properties()
                .Select(r => r.Value[modelName ?? ""] as JObject).FirstOrDefault(m => m != null);
            if (model == null)
                ErrorCode.ThrowException(ErrorCode.WM000065, new object[] { modelName, "any repository" });
            return model;
        }

        public static string TestDataSource(string dsType, string accessData)
        {
            if (string.IsNullOrEmpty(dsType))
                ErrorCode.ThrowException(ErrorCode.WM000030);
            DbProviderFactory factory = null;
            try { factory = DbProviderFactories.GetFactory(dsType); }
            catch (Exception ex) { ErrorCode.ThrowException(ErrorCode.WM000029, null, ex); }
            using (DbConnection connection = factory.CreateConnection())
            {
                connection.ConnectionString = accessData;
                connection.Open();
                return (connection.State == ConnectionState.Open).ToString();
            }
        }

        /// <summary>
        /// The attribute definitions of entity fqn in the model of that name, or in any model
        /// when none is named.
        /// </summary>
        private static JArray FindEntity(string modelName, string fqn)
        {
            JArray entity = ((JObject)m_Data["repositories"]).Properties()
                .SelectMany(r => ((JObject)r.Value).Properties())
                .Where(m => string.IsNullOrEmpty(modelName) || m.Name == modelName)
                .Select(m => m.Value["entities"][fqn ?? ""] as JArray).FirstOrDefault(e => e != null);
            if (entity == null)
                ErrorCode.ThrowException(ErrorCode.WM000007);
            return entity;
        }

        public static string GetFormHTML(string fqn, string modelName, string idPrefix, string mode, string data)
        {
            return FormHTML(fqn, FindEntity(modelName, fqn), idPrefix, mode, string.IsNullOrEmpty(data) ? new JObject() : JObject.Parse(data));
        }

        public static string CreateModelEntity(string fqn, string data, bool returnHTML)
        {
            JArray entity = FindEntity(null, fqn);
            JObject instance = new JObject(entity.Select(a => new JProperty((string)a["name"], a["default"])));
            if (!string.IsNullOrEmpty(data))
                instance.Merge(JObject.Parse(data));
            return returnHTML ? FormHTML(fqn, entity, "", "insert", instance) : instance.ToString(Formatting.None);
        }

        private static string FormHTML(string fqn, JArray entity, string idPrefix, string mode, JObject values)
        {
            bool review = string.Equals(mode, "review", StringComparison.OrdinalIgnoreCase);
            StringBuilder html = new StringBuilder("<div class=\"wm-form\" data-wm-entity=\"" + WebUtility.HtmlEncode(fqn) + "\">");
            foreach (JObject attribute in entity)
            {
                string name = (string)attribute["name"];
                string id = WebUtility.HtmlEncode((idPrefix ?? "") + name);
                html.Append("<label for=\"" + id + "\">" + WebUtility.HtmlEncode((string)attribute["label"]) + "</label>"
                    + "<input type=\"text\" id=\"" + id + "\" name=\"" + WebUtility.HtmlEncode(name) + "\" value=\""
                    + WebUtility.HtmlEncode((string)values[name] ?? "") + "\"" + (review ? " readonly=\"readonly\"" : "") + " />");
            }
            return html.Append("</div>").ToString();
        }
    }
}
