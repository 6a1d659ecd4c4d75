/*
 * Service client that sends the Authenticate, GetFormHTML and Rate operations either over REST or
 * through the SOAP client, chosen by the Protocol property of the base class. Each operation has
 * the same shape: REST posts the operation name with a flat array of alternating parameter names
 * and values, SOAP casts the wrapped client object and calls the matching method, and anything
 * else falls back to BadServiceClientTypeError. GetFormHTML and Rate send Session.AuthToken, so
 * they depend on a session that has been authenticated.
 */
using System.Web;
using Lansaren.WorldModeler;
using Lansaren.WorldModeler.Web.Lib;
using Lansaren.WorldModeler.Services.Client;
using Lansaren.WorldModeler.Services.Client.SOAP;
using Newtonsoft.Json;
using System.ServiceModel;
using IXRINO.WebServices.Client.SOAP;


namespace IXRINO.WebServices.Client
{
    /// <summary>
    /// Client functionality for WM services for WM webmin
    /// </summary>
    public partial class LordeRio : Lansaren.WorldModeler.Services.Client.WMServicesClientBase
    {
        /// <summary>
        /// Chains to the four-argument constructor with no session or URL, the default protocol and
        /// the IXRINORestService endpoint name.
        /// </summary>
        public LordeRio()
            : this(null, null, WMServicesCallProtocol.Default, "IXRINORestService")
        {
        }

        /// <summary>
        /// Matches the factory shape passed to WMServicesClientFactory.RegisterType; the defaults
        /// mirror the parameterless constructor.
        /// </summary>
        public static LordeRio Create(IClientSession session, string serviceUrl, WMServicesCallProtocol protocol = WMServicesCallProtocol.Default, string configEndpointName = "IXRINORestService")
        {
            return new LordeRio(session, serviceUrl, protocol, configEndpointName);
        }

        public override Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult Authenticate(string user, string password, string userKey)
        {
            switch (Protocol)
            {
                case WMServicesCallProtocol.REST:
                    // Passes userKey where the other REST calls pass Session.AuthToken.
                    return Post("Authenticate", new object[] { "username", user, "password", password, "userKey", userKey }, userKey);
                case WMServicesCallProtocol.SOAP:
                    // SOAP works only when the underlying client is a IXRINOWebServiceClient;
                    // any other object falls through to the error result.
                    if (m_ClientObject is IXRINO.WebServices.Client.SOAP.IXRINOWebServiceClient)
                    {
                        return (m_ClientObject as IXRINO.WebServices.Client.SOAP.IXRINOWebServiceClient).Authenticate(user, password, userKey);
                    }
                    break;
            }
            // Reached for any protocol other than REST or SOAP, and for SOAP with a client of
            // another type.
            return BadServiceClientTypeError("WMServices.Authenticate", userKey);
        }

        #region Functions used by framework but called internally:

        public ServiceResult GetFormHTML(string model, string fullyQualifiedName, string idPrefix, string mode, string data, string userKey)
        {
            switch (Protocol)
            {
                case WMServicesCallProtocol.REST:
                    // Array entries run name, value; for example a model of "m1" becomes the two
                    // entries "model", "m1".
                    return Post("GetFormHTML", new object[] { "model", model, "fullyQualifiedName", fullyQualifiedName, "idPrefix", idPrefix, "mode", mode, "data", data, "userKey", userKey }, Session.AuthToken);
                case WMServicesCallProtocol.SOAP:
                    if (m_ClientObject is IXRINO.WebServices.Client.SOAP.IXRINOWebServiceClient)
                    {
                        // The SOAP contract takes the token as its first argument rather than
                        // through the post header slot.
                        return (m_ClientObject as IXRINO.WebServices.Client.SOAP.IXRINOWebServiceClient).GetFormHTML(Session.AuthToken, model, fullyQualifiedName, idPrefix, mode, data, userKey);
                    }
                    break;
            }
            return BadServiceClientTypeError("WMServices.GetFormHTML", userKey);
        }

        public ServiceResult Rate(string model, string args, string userKey)
        {
            switch (Protocol)
            {
                case WMServicesCallProtocol.REST:
                    return Post("Rate", new object[] { "model", model, "args", args, "userKey", userKey }, Session.AuthToken);
                case WMServicesCallProtocol.SOAP:
                    if (m_ClientObject is IXRINO.WebServices.Client.SOAP.IXRINOWebServiceClient)
                    {
                        return (m_ClientObject as IXRINO.WebServices.Client.SOAP.IXRINOWebServiceClient).Rate(Session.AuthToken, model, args, userKey);
                    }
                    break;
            }
            return BadServiceClientTypeError("WMServices.Rate", userKey);
        }
        #endregion
    }
}
