using Lansaren.WorldModeler.Services.Client;
using IXRINO.WebServices.Client.SOAP;

namespace IXRINO.WebServices.Client
{
    public partial class LordeRio
    {
        /// <summary>
        /// On SOAP the IXRINOWebServiceClient of that endpoint name (at serviceUrl when one is
        /// given) carries the calls.
        /// </summary>
        public LordeRio(IClientSession session, string serviceUrl, WMServicesCallProtocol protocol, string configEndpointName)
            : base(session, serviceUrl, protocol, configEndpointName)
        {
            if (Protocol == WMServicesCallProtocol.SOAP)
                m_ClientObject = serviceUrl == null ? new IXRINOWebServiceClient(configEndpointName) : new IXRINOWebServiceClient(configEndpointName, serviceUrl);
        }
    }
}
