/*
 * Signs in with the WM client and checks the same calls over SOAP and REST. GetTokenUser returns
 * the signed-in user as a keyed table and echoes the user key, and LoadModel returns a model for a
 * known name and WM000065 for an unknown one. SignIn registers the client type once and opens a
 * ClientSession. The SOAP run goes through FreshDomain with a null URL, so the endpoint comes from
 * configuration.
 */
using System.Data;
using Lansaren.WorldModeler.Services.Client;
using Lansaren.WorldModeler.Services.Client.SOAP;
using Xunit;
using WMServicesClient = Lansaren.WorldModeler.Services.Client.WMServicesClient;

namespace Lansaren.Tests
{
    /// <summary>
    /// The WM client over both transports against the stand-in services that the start command
    /// runs (SOAP at the configured endpoint, REST on port 8092).
    /// </summary>
    public class StandInServicesTests
    {
        public const string RestWMServices = "http://127.0.0.1:8092/WMServices";

        internal static ClientSession SignIn(WMServicesCallProtocol protocol, string serviceUrl)
        {
            ClientFrameworkTests.RegisterOnce(typeof(WMServicesClient).FullName, WMServicesClient.Create);
            // No user key is given at sign-in; the key k is passed with each call instead.
            return new ClientSession(typeof(WMServicesClient).FullName, "demo", "demo-pass", null, serviceUrl, protocol);
        }

        private static void SignInReadUserAndLoadModel(WMServicesCallProtocol protocol, string serviceUrl)
        {
            WMServicesClient client = SignIn(protocol, serviceUrl).ServiceClient as WMServicesClient;

            ServiceResult user = client.GetTokenUser(null, "k");
            Assert.Equal("Success", user.Code);
            Assert.Equal("k", user.UserKey);
            DataTable table = ServiceResultUtils.ReadTableValue(user);
            Assert.Equal("demo", table.Rows[0]["USER_NAME"]);
            Assert.Equal("ID", table.PrimaryKey[0].ColumnName);

            ServiceResult model = client.LoadModel("WM APP Basic Framework", "WMCORE");
            Assert.Equal("Success", model.Code);
            Assert.NotEmpty(model.Value);
            Assert.Equal("WM000065", client.LoadModel("No Such Model", "WMCORE").Code);
        }

        [Fact]
        public void SoapClientSignsInReadsItsUserAndLoadsTheAppModel()
        {
            FreshDomain.Run(() => SignInReadUserAndLoadModel(WMServicesCallProtocol.SOAP, null));
        }

        [Fact]
        public void RestClientSignsInReadsItsUserAndLoadsTheAppModel()
        {
            SignInReadUserAndLoadModel(WMServicesCallProtocol.REST, RestWMServices);
        }
    }
}
