namespace Lansaren.WorldModeler.Services.Client.SOAP {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SOAP.IWMServices")]
    public interface IWMServices {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWMServices/Authenticate", ReplyAction="http://tempuri.org/IWMServices/AuthenticateResponse")]
        Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult Authenticate(string user, string password, string userKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWMServices/GetTokenUser", ReplyAction="http://tempuri.org/IWMServices/GetTokenUserResponse")]
        Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult GetTokenUser(string token, string userKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWMServices/SignOff", ReplyAction="http://tempuri.org/IWMServices/SignOffResponse")]
        Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult SignOff(string token, string userKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWMServices/CheckAccess", ReplyAction="http://tempuri.org/IWMServices/CheckAccessResponse")]
        Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult CheckAccess(string authToken, string accessorID, string accessorType, string appName, string resourceID, string resourceType, string requestedAccess, string scope, string userKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWMServices/TestDataSource", ReplyAction="http://tempuri.org/IWMServices/TestDataSourceResponse")]
        Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult TestDataSource(string authToken, string dsType, string accessData, string userKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWMServices/ListRepositories", ReplyAction="http://tempuri.org/IWMServices/ListRepositoriesResponse")]
        Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult ListRepositories(string authToken, string userKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWMServices/ListModels", ReplyAction="http://tempuri.org/IWMServices/ListModelsResponse")]
        Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult ListModels(string authToken, string repositories, string showVersions, string userKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWMServices/LoadModel", ReplyAction="http://tempuri.org/IWMServices/LoadModelResponse")]
        Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult LoadModel(string authToken, string model, string version, string repository, string userKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWMServices/SaveModel", ReplyAction="http://tempuri.org/IWMServices/SaveModelResponse")]
        Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult SaveModel(string authToken, string modelToken, string userKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWMServices/Execute", ReplyAction="http://tempuri.org/IWMServices/ExecuteResponse")]
        Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult Execute(string authToken, string modelToken, string elemFQN, string args, string userKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWMServices/GetFormHTML", ReplyAction="http://tempuri.org/IWMServices/GetFormHTMLResponse")]
        Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult GetFormHTML(string authToken, string fullyQualifiedName, string model, string idPrefix, string mode, string data, string userKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWMServices/CreateModelEntity", ReplyAction="http://tempuri.org/IWMServices/CreateModelEntityResponse")]
        Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult CreateModelEntity(string authToken, string fullyQualifiedName, string data, string transactionID, bool returnHTML, string userKey);
    }
}
