using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using Lansaren.WorldModeler.Services.Client.SOAP;

namespace IXRINO.WebServices.Client.SOAP
{
    [ServiceContractAttribute(ConfigurationName="SOAP.IRFMWebService")]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IRFMWebService
    {
        [OperationContractAttribute(Action = "http://tempuri.org/IRFMWebService/Authenticate", ReplyAction = "http://tempuri.org/IRFMWebService/AuthenticateResponse")]
        ServiceResult Authenticate(string user, string password, string userKey);

        [OperationContractAttribute(Action = "http://tempuri.org/IRFMWebService/GetFormHTML", ReplyAction = "http://tempuri.org/IRFMWebService/GetFormHTMLResponse")]
        ServiceResult GetFormHTML(string authorizationToken, string model, string fullyQualifiedName, string idPrefix, string mode, string data, string userKey);

        [OperationContractAttribute(Action = "http://tempuri.org/IRFMWebService/Rate", ReplyAction = "http://tempuri.org/IRFMWebService/RateResponse")]
        ServiceResult Rate(string authToken, string modelToken, string args, string userKey);
    }
}
