namespace Lansaren.WorldModeler.Services.Client.SOAP {
    using System.Runtime.Serialization;
    using System.ServiceModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ServiceResult", Namespace="http://schemas.datacontract.org/2004/07/Lansaren.WorldModeler.Services")]
    public class ServiceResult : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string AuthorizationTokenField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FullyQualifiedNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MessageField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ServiceNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ServiceUrlField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string UserKeyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ValueField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AuthorizationToken {
            get {
                return this.AuthorizationTokenField;
            }
            set {
                if ((object.ReferenceEquals(this.AuthorizationTokenField, value) != true)) {
                    this.AuthorizationTokenField = value;
                    this.RaisePropertyChanged("AuthorizationToken");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Code {
            get {
                return this.CodeField;
            }
            set {
                if ((object.ReferenceEquals(this.CodeField, value) != true)) {
                    this.CodeField = value;
                    this.RaisePropertyChanged("Code");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FullyQualifiedName {
            get {
                return this.FullyQualifiedNameField;
            }
            set {
                if ((object.ReferenceEquals(this.FullyQualifiedNameField, value) != true)) {
                    this.FullyQualifiedNameField = value;
                    this.RaisePropertyChanged("FullyQualifiedName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message {
            get {
                return this.MessageField;
            }
            set {
                if ((object.ReferenceEquals(this.MessageField, value) != true)) {
                    this.MessageField = value;
                    this.RaisePropertyChanged("Message");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ServiceName {
            get {
                return this.ServiceNameField;
            }
            set {
                if ((object.ReferenceEquals(this.ServiceNameField, value) != true)) {
                    this.ServiceNameField = value;
                    this.RaisePropertyChanged("ServiceName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ServiceUrl {
            get {
                return this.ServiceUrlField;
            }
            set {
                if ((object.ReferenceEquals(this.ServiceUrlField, value) != true)) {
                    this.ServiceUrlField = value;
                    this.RaisePropertyChanged("ServiceUrl");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UserKey {
            get {
                return this.UserKeyField;
            }
            set {
                if ((object.ReferenceEquals(this.UserKeyField, value) != true)) {
                    this.UserKeyField = value;
                    this.RaisePropertyChanged("UserKey");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Value {
            get {
                return this.ValueField;
            }
            set {
                if ((object.ReferenceEquals(this.ValueField, value) != true)) {
                    this.ValueField = value;
                    this.RaisePropertyChanged("Value");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class WMServicesClient : System.ServiceModel.ClientBase<IWMServices>, IWMServices {
        
        public WMServicesClient() {
        }
        
        public WMServicesClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public WMServicesClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WMServicesClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WMServicesClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult Authenticate(string user, string password, string userKey) {
            return base.Channel.Authenticate(user, password, userKey);
        }
        
        public Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult GetTokenUser(string token, string userKey) {
            return base.Channel.GetTokenUser(token, userKey);
        }
        
        public Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult SignOff(string token, string userKey) {
            return base.Channel.SignOff(token, userKey);
        }
        
        public Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult CheckAccess(string authToken, string accessorID, string accessorType, string appName, string resourceID, string resourceType, string requestedAccess, string scope, string userKey) {
            return base.Channel.CheckAccess(authToken, accessorID, accessorType, appName, resourceID, resourceType, requestedAccess, scope, userKey);
        }
        
        public Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult TestDataSource(string authToken, string dsType, string accessData, string userKey) {
            return base.Channel.TestDataSource(authToken, dsType, accessData, userKey);
        }
        
        public Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult ListRepositories(string authToken, string userKey) {
            return base.Channel.ListRepositories(authToken, userKey);
        }
        
        public Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult ListModels(string authToken, string repositories, string showVersions, string userKey) {
            return base.Channel.ListModels(authToken, repositories, showVersions, userKey);
        }
        
        public Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult LoadModel(string authToken, string model, string version, string repository, string userKey) {
            return base.Channel.LoadModel(authToken, model, version, repository, userKey);
        }
        
        public Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult Execute(string authToken, string modelToken, string elemFQN, string args, string userKey) {
            return base.Channel.Execute(authToken, modelToken, elemFQN, args, userKey);
        }
        
        public Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult SaveModel(string authToken, string modelToken, string userKey) {
            return base.Channel.SaveModel(authToken, modelToken, userKey);
        }
        
        public Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult GetFormHTML(string authToken, string fullyQualifiedName, string model, string idPrefix, string mode, string data, string userKey) {
            return base.Channel.GetFormHTML(authToken, fullyQualifiedName, model, idPrefix, mode, data, userKey);
        }
        
        public Lansaren.WorldModeler.Services.Client.SOAP.ServiceResult CreateModelEntity(string authToken, string fullyQualifiedName, string data, string transactionID, bool returnHTML, string userKey) {
            return base.Channel.CreateModelEntity(authToken, fullyQualifiedName, data, transactionID, returnHTML, userKey);
        }
    }
}
