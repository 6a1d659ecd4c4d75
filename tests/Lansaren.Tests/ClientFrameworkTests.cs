/*
 * Tests the client framework against a local form listener and in fresh application domains. A
 * ClientSession resolves a registered client type by key, authenticates over REST and keeps the
 * token for later posts, while the factory and the base client report misuse through numbered
 * error codes. FormListener records the path and form of each request, and its delegate gives the
 * reply body, so the tests check both what the client sent and how it decoded the reply.
 * Registrations in WMServicesClientFactory are shared by every test, so each one goes through
 * RegisterOnce. Tests that depend on a configuration file run through FreshDomain.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using IXRINO.WebServices.Client;
using Lansaren.WorldModeler;
using Lansaren.WorldModeler.Services.Client;
using Lansaren.WorldModeler.Services.Client.SOAP;
using Xunit;
using WMServicesClient = Lansaren.WorldModeler.Services.Client.WMServicesClient;

namespace Lansaren.Tests
{
    public class ClientFrameworkTests
    {
        /// <summary>
        /// Exposes the protected BadServiceClientTypeError and builds a client with no session and
        /// a port-1 URL that the tests never post to, so it serves only for checks that need no
        /// service call.
        /// </summary>
        private class BareClient : WMServicesClientBase
        {
            public BareClient(WMServicesCallProtocol protocol) : base(null, "http://127.0.0.1:1/", protocol, null) { }
            public ServiceResult BadType(string serviceName, string userKey) { return BadServiceClientTypeError(serviceName, userKey); }
        }

        /// <summary>
        /// Fails the test unless the action throws, then returns the error code read from the
        /// exception, so checks can compare codes directly.
        /// </summary>
        private static string Code(Action action)
        {
            return ErrorCode.GetCodeFromException(Assert.ThrowsAny<Exception>(action));
        }

        /// <summary>
        /// Registrations last for the whole domain, and registering a key twice fails with
        /// WM000096, so callers that share a key check first. The lock on the factory type keeps
        /// two callers from both passing the check.
        /// </summary>
        internal static void RegisterOnce(string key, WMServicesClientCreator creator)
        {
            lock (typeof(WMServicesClientFactory))
                if (!WMServicesClientFactory.IsRegistered(key))
                    WMServicesClientFactory.RegisterType(key, creator);
        }

        [Fact]
        public void ClientSessionCreatesTheRegisteredClientAndPostsThroughIt()
        {
            // Authenticate answers with token-1 and echoes the user key; every other path gets an
            // HTML-escaped value, which the client has to decode back to <b>&.
            using (FormListener service = new FormListener((path, form) =>
                path.EndsWith("/Authenticate") ? "{\"Code\":\"Success\",\"Value\":\"token-1\",\"UserKey\":\"" + form["userKey"] + "\"}"
                : "{\"Code\":\"Success\",\"Value\":\"<b>&amp;\",\"ServiceName\":\"Execute\"}"))
            {
                RegisterOnce(typeof(WMServicesClient).FullName, WMServicesClient.Create);
                // Building the session authenticates at once, which is why Authenticate is the
                // first recorded request.
                ClientSession session = new ClientSession(typeof(WMServicesClient).FullName, "ann", "pw", "k1", service.Url, WMServicesCallProtocol.REST);
                Assert.Equal("token-1", session.AuthToken);
                WMServicesClient client = session.ServiceClient as WMServicesClient;
                Assert.Same(session, client.Session);

                // authToken comes from the session rather than from an argument, and the model
                // token goes out under the field name modelToken.
                ServiceResult result = client.Execute("model-1", "Rate", "{\"a\":1}", "k2");
                Assert.Equal("Success", result.Code);
                Assert.Equal("<b>&", result.Value);
                Assert.Equal("Execute", result.ServiceName);

                Assert.Equal("/svc/Authenticate", service.Requests[0].Key);
                Assert.Equal("ann", service.Requests[0].Value["user"]);
                Assert.Equal("pw", service.Requests[0].Value["password"]);
                NameValueCollection execute = service.Requests[1].Value;
                Assert.Equal("/svc/Execute", service.Requests[1].Key);
                Assert.Equal("token-1", execute["authToken"]);
                Assert.Equal("model-1", execute["modelToken"]);
                Assert.Equal("{\"a\":1}", execute["args"]);
                Assert.Equal("k2", execute["userKey"]);
            }
        }

        [Fact]
        public void ClientSessionFailsWithTheServiceCode()
        {
            using (FormListener service = new FormListener((path, form) => "{\"Code\":\"WM000001\",\"Message\":\"bad user\"}"))
            {
                RegisterOnce(typeof(WMServicesClient).FullName, WMServicesClient.Create);
                // A failing Authenticate reply makes the constructor throw, with the service's
                // code in the message.
                Exception ex = Assert.ThrowsAny<Exception>(() => new ClientSession(typeof(WMServicesClient).FullName, "ann", "wrong", null, service.Url, WMServicesCallProtocol.REST));
                Assert.Contains("WM000001", ex.Message);
            }
        }

        [Fact]
        public void FactoryRefusesBadKeysAndMissingSession()
        {
            // Each misuse has its own code: a null key, a null creator, a duplicate key, Create
            // with a null key, and an unknown key; WM000025 comes from Create with a registered
            // key but a null session.
            Assert.Equal("WM000094", Code(() => WMServicesClientFactory.RegisterType(null, LordeRio.Create)));
            Assert.Equal("WM000095", Code(() => WMServicesClientFactory.RegisterType("Tests.NoCreator", null)));
            RegisterOnce("Tests.Twice", LordeRio.Create);
            Assert.Equal("WM000096", Code(() => WMServicesClientFactory.RegisterType("Tests.Twice", LordeRio.Create)));
            Assert.Equal("WM000097", Code(() => WMServicesClientFactory.Create(null, null, null, WMServicesCallProtocol.REST)));
            Assert.Equal("WM000098", Code(() => WMServicesClientFactory.Create("Tests.Unregistered", null, null, WMServicesCallProtocol.REST)));
            Assert.Equal("WM000025", Code(() => WMServicesClientFactory.Create("Tests.Twice", null, null, WMServicesCallProtocol.REST)));
        }

        [Fact]
        public void FactoryGivesTheCreatorsOwnDefaultEndpoint()
        {
            FreshDomain.Run(CreateLordeRioThroughTheFactory);
        }

        private static void CreateLordeRioThroughTheFactory()
        {
            RegisterOnce(typeof(LordeRio).FullName, LordeRio.Create);
            // The URL is null, so the client has to take its address from the configuration, as
            // the assertion below checks.
            WMServicesClientBase client = WMServicesClientFactory.Create(typeof(LordeRio).FullName, new StubSession(), null, WMServicesCallProtocol.SOAP);
            Assert.IsType<LordeRio>(client);
            Assert.Equal(WMServicesCallProtocol.SOAP, client.Protocol);
            // The endpoint "IXRINORestService" of the configuration gives the URL.
            Assert.Equal("http://127.0.0.1:8091/IXRINO", client.ServiceUrl);
        }

        /// <summary>
        /// Supplies a fixed token and no client, which is enough for the factory to accept it as a
        /// session.
        /// </summary>
        private class StubSession : IClientSession
        {
            public string AuthToken { get { return "t"; } }
            public WMServicesClientBase ServiceClient { get { return null; } }
        }

        /// <summary>
        /// Writes the configuration to a temporary file and runs MakeDefaultClient in a fresh
        /// domain given that file. It returns the protocol name the domain stored under Result, and
        /// the file is deleted even when the run throws.
        /// </summary>
        private static string DefaultProtocolWith(string configXml)
        {
            string config = Path.GetTempFileName();
            File.WriteAllText(config, configXml);
            try
            {
                return FreshDomain.Run(MakeDefaultClient, config) as string;
            }
            finally
            {
                File.Delete(config);
            }
        }

        private static void MakeDefaultClient()
        {
            // The protocol is stored as a string under Result, which is how DefaultProtocolWith
            // gets the answer back out of the other domain.
            AppDomain.CurrentDomain.SetData("Result", new BareClient(WMServicesCallProtocol.Default).Protocol.ToString());
        }

        [Fact]
        public void DefaultProtocolComesFromTheConfigurationAndIsRequired()
        {
            Assert.Equal("SOAP", DefaultProtocolWith("<configuration><appSettings><add key=\"DefaultClientProtocol\" value=\"SOAP\" /></appSettings></configuration>"));
            // Without the DefaultClientProtocol setting, asking for the Default protocol fails
            // with WM000026.
            Assert.Equal("WM000026", Code(() => DefaultProtocolWith("<configuration/>")));
        }

        [Fact]
        public void BaseAuthenticateAndBadClientTypeReportTheClass()
        {
            BareClient client = new BareClient(WMServicesCallProtocol.REST);
            // The base class's Authenticate throws WM000099, and its message names the concrete
            // class.
            Exception ex = Assert.ThrowsAny<Exception>(() => client.Authenticate("u", "p", null));
            Assert.Equal("WM000099", ErrorCode.GetCodeFromException(ex));
            Assert.Contains(typeof(BareClient).FullName, ex.Message);

            // A bad client type comes back as a result rather than an exception, carrying
            // WM000000, the given service name and the given user key.
            ServiceResult bad = client.BadType("WMServices.Rate", "k");
            Assert.Equal("WM000000", bad.Code);
            Assert.Contains("WMServices.Rate", bad.Message);
            Assert.Contains(typeof(BareClient).FullName, bad.Message);
            Assert.Equal("WMServices.Rate", bad.ServiceName);
            Assert.Equal("k", bad.UserKey);
        }
    }
}
