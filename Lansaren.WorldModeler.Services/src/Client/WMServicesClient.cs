/*
 * Sends each WorldModeler operation either as a REST form post through the base class's Post or
 * through the generated SOAP proxy kept in m_ClientObject, choosing by Protocol. The constructor
 * creates that proxy only when Protocol is SOAP, and the private Soap property reads it back with
 * a type check. Apart from Authenticate, the operations send Session.AuthToken as the caller's
 * authorization instead of taking it as an argument. Several operations always send a null
 * userKey, and LoadModel always sends a null version. When Protocol is neither REST nor SOAP, or a
 * SOAP client has no proxy, an operation returns the result of BadServiceClientTypeError with its
 * own operation name.
 */
using Lansaren.WorldModeler.Services.Client.SOAP;

namespace Lansaren.WorldModeler.Services.Client
{
    /// <summary>
    /// Client of the WorldModeler services, over REST (Post) or SOAP (SOAP.WMServicesClient).
    /// </summary>
    public class WMServicesClient : WMServicesClientBase
    {
        public WMServicesClient(IClientSession session, string serviceUrl, WMServicesCallProtocol protocol, string configEndpointName)
            : base(session, serviceUrl, protocol, configEndpointName)
        {
            // With a null serviceUrl the proxy takes its address from the configured endpoint of
            // that name. Otherwise serviceUrl overrides that address. For REST no proxy is created
            // here.
            if (Protocol == WMServicesCallProtocol.SOAP)
                m_ClientObject = serviceUrl == null ? new SOAP.WMServicesClient(configEndpointName) : new SOAP.WMServicesClient(configEndpointName, serviceUrl);
        }

        /// <summary>
        /// Registered with WMServicesClientFactory, in the shape the factory expects.
        /// </summary>
        public static WMServicesClient Create(IClientSession session, string serviceUrl, WMServicesCallProtocol protocol = WMServicesCallProtocol.Default, string configEndpointName = "WMServices")
        {
            return new WMServicesClient(session, serviceUrl, protocol, configEndpointName);
        }

        /// <summary>
        /// The as cast gives null when m_ClientObject holds anything other than a
        /// SOAP.WMServicesClient. That is why each SOAP branch checks Soap first and otherwise
        /// breaks out to the error result.
        /// </summary>
        private SOAP.WMServicesClient Soap { get { return m_ClientObject as SOAP.WMServicesClient; } }

        public override ServiceResult Authenticate(string user, string password, string userKey)
        {
            switch (Protocol)
            {
                case WMServicesCallProtocol.REST:
                    // The field array alternates names and values, so user, password and userKey
                    // become three named fields.
                    return Post("Authenticate", new object[] { "user", user, "password", password, "userKey", userKey }, userKey);
                case WMServicesCallProtocol.SOAP:
                    if (Soap != null)
                        return Soap.Authenticate(user, password, userKey);
                    break;
            }
            // Reached when Protocol is neither REST nor SOAP, or when Protocol is SOAP but no
            // proxy is set.
            return BadServiceClientTypeError("WMServices.Authenticate", userKey);
        }

        /// <summary>
        /// A null token asks for the user of this session's own token.
        /// </summary>
        public ServiceResult GetTokenUser(string token, string userKey)
        {
            token = token ?? Session.AuthToken;
            switch (Protocol)
            {
                case WMServicesCallProtocol.REST:
                    // The token being asked about goes in the fields, while the session's own
                    // token goes in the authorization argument. Even when a caller asks about
                    // another token, the request is still authorized by this session.
                    return Post("GetTokenUser", new object[] { "token", token, "userKey", userKey }, Session.AuthToken);
                case WMServicesCallProtocol.SOAP:
                    if (Soap != null)
                        return Soap.GetTokenUser(token, userKey);
                    break;
            }
            return BadServiceClientTypeError("WMServices.GetTokenUser", userKey);
        }

        public ServiceResult LoadModel(string model, string repository)
        {
            switch (Protocol)
            {
                case WMServicesCallProtocol.REST:
                    // Version and userKey are null here, and the SOAP branch passes the same
                    // nulls. Callers of this overload cannot choose a model version.
                    return Post("LoadModel", new object[] { "model", model, "version", null, "repository", repository, "userKey", null }, Session.AuthToken);
                case WMServicesCallProtocol.SOAP:
                    if (Soap != null)
                        return Soap.LoadModel(Session.AuthToken, model, null, repository, null);
                    break;
            }
            return BadServiceClientTypeError("WMServices.LoadModel", null);
        }

        public ServiceResult SaveModel(string modelToken)
        {
            switch (Protocol)
            {
                case WMServicesCallProtocol.REST:
                    // The session token names the caller, and modelToken, likely returned by
                    // LoadModel, names the model to save.
                    return Post("SaveModel", new object[] { "modelToken", modelToken, "userKey", null }, Session.AuthToken);
                case WMServicesCallProtocol.SOAP:
                    if (Soap != null)
                        return Soap.SaveModel(Session.AuthToken, modelToken, null);
                    break;
            }
            return BadServiceClientTypeError("WMServices.SaveModel", null);
        }

        public ServiceResult Execute(string modelToken, string elemFQN, string args, string userKey = null)
        {
            switch (Protocol)
            {
                case WMServicesCallProtocol.REST:
                    // Only Execute, GetFormHTML, GetTokenUser and Authenticate forward a caller's
                    // userKey. Here it is optional and defaults to null.
                    return Post("Execute", new object[] { "modelToken", modelToken, "elemFQN", elemFQN, "args", args, "userKey", userKey }, Session.AuthToken);
                case WMServicesCallProtocol.SOAP:
                    if (Soap != null)
                        return Soap.Execute(Session.AuthToken, modelToken, elemFQN, args, userKey);
                    break;
            }
            return BadServiceClientTypeError("WMServices.Execute", userKey);
        }

        public ServiceResult TestDataSource(string dsType, string accessData)
        {
            switch (Protocol)
            {
                case WMServicesCallProtocol.REST:
                    // The data-source test runs under the session's token, and the caller cannot
                    // set a userKey.
                    return Post("TestDataSource", new object[] { "dsType", dsType, "accessData", accessData, "userKey", null }, Session.AuthToken);
                case WMServicesCallProtocol.SOAP:
                    if (Soap != null)
                        return Soap.TestDataSource(Session.AuthToken, dsType, accessData, null);
                    break;
            }
            return BadServiceClientTypeError("WMServices.TestDataSource", null);
        }

        public ServiceResult GetFormHTML(string fullyQualifiedName, string model, string idPrefix, string mode, string data, string userKey)
        {
            switch (Protocol)
            {
                case WMServicesCallProtocol.REST:
                    // Every argument is forwarded in the same order over both protocols, with the
                    // session token added in front for SOAP.
                    return Post("GetFormHTML", new object[] { "fullyQualifiedName", fullyQualifiedName, "model", model, "idPrefix", idPrefix, "mode", mode, "data", data, "userKey", userKey }, Session.AuthToken);
                case WMServicesCallProtocol.SOAP:
                    if (Soap != null)
                        return Soap.GetFormHTML(Session.AuthToken, fullyQualifiedName, model, idPrefix, mode, data, userKey);
                    break;
            }
            return BadServiceClientTypeError("WMServices.GetFormHTML", userKey);
        }

        public ServiceResult CreateModelEntity(string fullyQualifiedName, string data, string transactionID, bool returnHTML)
        {
            switch (Protocol)
            {
                case WMServicesCallProtocol.REST:
                    // returnHTML is the only value in these field arrays that is not a string. The
                    // SOAP branch passes it as a bool as well.
                    return Post("CreateModelEntity", new object[] { "fullyQualifiedName", fullyQualifiedName, "data", data, "transactionID", transactionID, "returnHTML", returnHTML, "userKey", null }, Session.AuthToken);
                case WMServicesCallProtocol.SOAP:
                    if (Soap != null)
                        return Soap.CreateModelEntity(Session.AuthToken, fullyQualifiedName, data, transactionID, returnHTML, null);
                    break;
            }
            return BadServiceClientTypeError("WMServices.CreateModelEntity", null);
        }
    }
}
