using IXRINO.WebServices.Client;
using Lansaren.WorldModeler.Services.Client.SOAP;
using System.ServiceModel;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ServiceModel.Channels;

namespace IXRINO.WebServices.Client.SOAP {
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    public class IXRINOWebServiceClient : System.ServiceModel.ClientBase<IRFMWebService>, IRFMWebService {
        
        public IXRINOWebServiceClient() {
        }

        public IXRINOWebServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public IXRINOWebServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public IXRINOWebServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public IXRINOWebServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public ServiceResult Authenticate(string user, string password, string userKey) {
            return base.Channel.Authenticate(user, password, userKey);
        }

        #region Functions used by framework but called internally:

        public ServiceResult GetFormHTML(string authorizationToken, string model, string fullyQualifiedName, string idPrefix, string mode, string data, string userKey) {
            return base.Channel.GetFormHTML(authorizationToken, model, fullyQualifiedName, idPrefix, mode, data, userKey);
        }

        public ServiceResult Rate(string authToken, string modelToken, string args, string userKey) {
            return base.Channel.Rate(authToken, modelToken, args, userKey);
        }

        #endregion
    }
}
