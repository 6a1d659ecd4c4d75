/*
 * Holds what every WM services client shares: its session, its call protocol and its service URL.
 * The Default protocol is resolved from the DefaultClientProtocol app setting, and a missing URL
 * from the client endpoint of the given name in system.serviceModel. REST calls go through Post,
 * which form-encodes the name/value pairs, posts them to ServiceUrl plus the service name and
 * deserializes the JSON reply. SOAP subclasses keep their own client object in m_ClientObject.
 * Authenticate reports WM000099 unless a subclass overrides it.
 */
namespace Lansaren.WorldModeler.Services.Client
{
    using System;
    using System.Configuration;
    using System.ServiceModel.Configuration;
    using System.Text;
    using System.Web;
    using Lansaren.Common;
    using Lansaren.WorldModeler.Services.Client.SOAP;
    using Newtonsoft.Json;

    public enum WMServicesCallProtocol { Default, REST, SOAP }

    /// <summary>
    /// Base of the WM services clients: holds the session, the protocol and the service URL,
    /// and posts REST calls. Subclasses hold their SOAP client in m_ClientObject.
    /// </summary>
    public abstract class WMServicesClientBase
    {
        protected object m_ClientObject;

        public IClientSession Session { get { return m_Session; } }
        private IClientSession m_Session;

        public WMServicesCallProtocol Protocol { get { return m_Protocol; } }
        private WMServicesCallProtocol m_Protocol;

        public string ServiceUrl { get { return m_ServiceUrl; } }
        private string m_ServiceUrl;

        protected WMServicesClientBase(IClientSession session, string serviceUrl, WMServicesCallProtocol protocol, string configEndpointName)
        {
            m_Session = session;
            // The setting is parsed case-insensitively, so "soap" gives SOAP. A missing or empty
            // setting goes to ErrorCode.ThrowException with WM000026, and a name outside the enum
            // makes Enum.Parse throw.
            if (protocol == WMServicesCallProtocol.Default)
            {
                string setting = ConfigurationManager.AppSettings["DefaultClientProtocol"];
                if (string.IsNullOrEmpty(setting))
                    ErrorCode.ThrowException("WM000026");
                protocol = (WMServicesCallProtocol)Enum.Parse(typeof(WMServicesCallProtocol), setting, true);
            }
            m_Protocol = protocol;
            // An explicit serviceUrl takes precedence over config. When it is null and no endpoint
            // matches, ServiceUrl is null.
            m_ServiceUrl = serviceUrl ?? EndpointAddress(configEndpointName);
        }

        /// <summary>
        /// The address of the client endpoint of that name in system.serviceModel, or null.
        /// </summary>
        private static string EndpointAddress(string configEndpointName)
        {
            ClientSection clients = ConfigurationManager.GetSection("system.serviceModel/client") as ClientSection;
            // A missing client section, or no endpoint with exactly that name (compared
            // case-sensitively), gives null. The first matching endpoint wins.
            if (clients != null)
                foreach (ChannelEndpointElement endpoint in clients.Endpoints)
                    if (endpoint.Name == configEndpointName && endpoint.Address != null)
                        return endpoint.Address.ToString();
            return null;
        }

        public virtual ServiceResult Authenticate(string user, string password, string userKey)
        {
            ErrorCode.ThrowException("WM000099", new object[] { GetType().FullName });
            return null;
        }

        /// <summary>
        /// Posts the alternating name/value pairs and the auth token as a form to
        /// ServiceUrl/serviceName and reads the JSON ServiceResult it answers.
        /// </summary>
        protected ServiceResult Post(string serviceName, object[] nameValuePairs, string authToken)
        {
            // The token always goes first, with an empty value for null. For example, pairs
            // {"model", "A B", "version", null} and a null token give
            // authToken=&model=A+B&version=.
            StringBuilder form = new StringBuilder("authToken=" + HttpUtility.UrlEncode(authToken ?? ""));
            // The i + 1 < Length test stops before a trailing name that has no value, so an
            // odd-length array loses its last item.
            for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
                form.Append("&" + HttpUtility.UrlEncode(nameValuePairs[i].ToString()) + "="
                    + HttpUtility.UrlEncode(nameValuePairs[i + 1] == null ? "" : nameValuePairs[i + 1].ToString()));
            // A trailing slash on ServiceUrl is dropped so that exactly one separator precedes the
            // service name.
            string reply = Utils.HttpPost(m_ServiceUrl.TrimEnd('/') + "/" + serviceName, form.ToString());
            return JsonConvert.DeserializeObject<ServiceResult>(reply);
        }

        /// <summary>
        /// Returns the error as a WM000000 result instead of throwing, so callers receive it like
        /// any other service reply.
        /// </summary>
        protected ServiceResult BadServiceClientTypeError(string serviceName, string userKey)
        {
            return new ServiceResult
            {
                Code = ErrorCode.WM000000,
                Message = "Service " + serviceName + " cannot be called through a client of type " + GetType().FullName
                    + " with protocol " + Protocol + ".",
                ServiceName = serviceName,
                UserKey = userKey
            };
        }
    }
}
