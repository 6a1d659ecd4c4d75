/*
 * Opens an authenticated session against the WorldModeler services. The constructor asks
 * WMServicesClientFactory for a client of the named type, calls Authenticate on it with the user's
 * credentials and keeps the returned Value as the auth token. Callers then read the client and the
 * token through IClientSession.
 */
namespace Lansaren.WorldModeler.Services.Client
{
    using System;
	using System.ServiceModel;
	using System.ServiceModel.Description;
	using System.ServiceModel.Channels;
	using System.IO;
	using Lansaren.WorldModeler.Services.Client.SOAP;

	public interface IClientSession
	{
		string AuthToken { get; }
		WMServicesClientBase ServiceClient { get; }
	}

    public class ClientSession : IClientSession
    {
        public string AuthToken { get { return m_AuthToken;  } }
        public WMServicesClientBase ServiceClient
        {
            get { 
                if (m_ServiceClient == null)
                    ErrorCode.ThrowException("WM000027");
                return m_ServiceClient;  
            }
        }
        private string m_AuthToken;

        private WMServicesClientBase m_ServiceClient;
        public ClientSession(string serviceClientType, string user, string password, string userKey, string serviceURI = null, WMServicesCallProtocol clientType = WMServicesCallProtocol.Default)
        {
            // The session passes itself to the factory while AuthToken is still null, because the
            // token is only assigned after Authenticate returns.
            m_ServiceClient = WMServicesClientFactory.Create(serviceClientType, this, serviceURI, clientType);
            if (m_ServiceClient == null)
                ErrorCode.ThrowException("WM000027");
            ServiceResult sr = m_ServiceClient.Authenticate(user, password, userKey);
            // Any Code other than the exact string "Success" ends construction with a plain
            // Exception that carries the code and message.
            if (sr.Code != "Success")
                throw new Exception("Error " + sr.Code + ": " + sr.Message);
            m_AuthToken = sr.Value;
        }
    }
}
