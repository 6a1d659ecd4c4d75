// Stand-in for the WorldModeler services (IWMServices) and the IXRINO services (IRFMWebService):
// each operation hands on to Store, over SOAP (ServiceHost) and REST (Program's listener) alike.
using System;
using IXRINO.WebServices.Client.SOAP;
using Lansaren.WorldModeler.Services.Client.SOAP;

namespace WorldModelerServicesStandIn
{
    /// <summary>
    /// Each operation of both classes hands Store.Run its service name, token and user key, with a
    /// lambda that calls the matching Store method, so the token check, locking and error codes all
    /// live in Store; both Authenticate methods pass false to skip the token check, and some
    /// arguments, such as version, showVersions and transactionID, are not passed on.
    /// </summary>
    public class WMServices : IWMServices
    {
        public ServiceResult Authenticate(string user, string password, string userKey)
        {
            return Store.Run("Authenticate", null, userKey, () => Store.Authenticate(user, password), false);
        }

        public ServiceResult GetTokenUser(string token, string userKey)
        {
            return Store.Run("GetTokenUser", token, userKey, () => Store.GetTokenUser(token));
        }

        public ServiceResult SignOff(string token, string userKey)
        {
            return Store.Run("SignOff", token, userKey, () => Store.SignOff(token));
        }

        public ServiceResult CheckAccess(string authToken, string accessorID, string accessorType, string appName, string resourceID, string resourceType, string requestedAccess, string scope, string userKey)
        {
            return Store.Run("CheckAccess", authToken, userKey, () => { throw new NotSupportedException("CheckAccess is not provided by the stand-in services."); });
        }

        public ServiceResult TestDataSource(string authToken, string dsType, string accessData, string userKey)
        {
            return Store.Run("TestDataSource", authToken, userKey, () => Store.TestDataSource(dsType, accessData));
        }

        public ServiceResult ListRepositories(string authToken, string userKey)
        {
            return Store.Run("ListRepositories", authToken, userKey, Store.ListRepositories);
        }

        public ServiceResult ListModels(string authToken, string repositories, string showVersions, string userKey)
        {
            return Store.Run("ListModels", authToken, userKey, () => Store.ListModels(repositories));
        }

        public ServiceResult LoadModel(string authToken, string model, string version, string repository, string userKey)
        {
            return Store.Run("LoadModel", authToken, userKey, () => Store.LoadModel(model, repository));
        }

        public ServiceResult SaveModel(string authToken, string modelToken, string userKey)
        {
            return Store.Run("SaveModel", authToken, userKey, () => Store.SaveModel(modelToken));
        }

        public ServiceResult Execute(string authToken, string modelToken, string elemFQN, string args, string userKey)
        {
            return Store.Run("Execute", authToken, userKey, () => Store.Execute(modelToken, elemFQN, args));
        }

        public ServiceResult GetFormHTML(string authToken, string fullyQualifiedName, string model, string idPrefix, string mode, string data, string userKey)
        {
            return Store.Run("GetFormHTML", authToken, userKey, () => Store.GetFormHTML(fullyQualifiedName, model, idPrefix, mode, data));
        }

        public ServiceResult CreateModelEntity(string authToken, string fullyQualifiedName, string data, string transactionID, bool returnHTML, string userKey)
        {
            return Store.Run("CreateModelEntity", authToken, userKey, () => Store.CreateModelEntity(fullyQualifiedName, data, returnHTML));
        }
    }

    public class IXRINOServices : IRFMWebService
    {
        public ServiceResult Authenticate(string user, string password, string userKey)
        {
            return Store.Run("Authenticate", null, userKey, () => Store.Authenticate(user, password), false);
        }

        public ServiceResult GetFormHTML(string authorizationToken, string model, string fullyQualifiedName, string idPrefix, string mode, string data, string userKey)
        {
            return Store.Run("GetFormHTML", authorizationToken, userKey, () => Store.GetFormHTML(fullyQualifiedName, model, idPrefix, mode, data));
        }

        public ServiceResult Rate(string authToken, string modelToken, string args, string userKey)
        {
            return Store.Run("Rate", authToken, userKey, () => Store.RateModel(modelToken, args));
        }
    }
}
