/*
 * Drives the IXRINO site on port 8081 as a browser would, posting IXRINOAjaxMessage forms through
 * SiteClient and checking the result, value and message fields of the JSON replies. The LordeRio
 * client is also tested here, over SOAP. SignIn logs in and returns the client still holding its
 * cookies, so later messages in the same test run as the signed-in user. The SOAP test runs its
 * body in a FreshDomain and passes no state back.
 */
using IXRINO.WebServices.Client;
using Lansaren.WorldModeler.Services.Client;
using Lansaren.WorldModeler.Services.Client.SOAP;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lansaren.Tests
{
    /// <summary>
    /// The IXRINO sample site over HTTP, as the start command runs it, and LordeRio as a library.
    /// </summary>
    public class IXRINOSiteTests
    {
        private static SiteClient SignIn()
        {
            SiteClient site = new SiteClient(SiteClient.IXRINOSite);
            JObject reply = site.Message("", "IXRINOAjaxMessage", "login", "username", "demo", "password", "demo-pass", "userkey", "u1");
            Assert.Equal("Success", (string)reply["result"]);
            // A token is exactly 32 lowercase hexadecimal characters.
            Assert.Matches("^[0-9a-f]{32}$", (string)reply["value"]);
            return site;
        }

        [Fact]
        public void LoginAnswersATokenAndRefusesAWrongPassword()
        {
            // A good login comes first; then a fresh client with no cookies sends a wrong password
            // and must get WM000001 in the error message.
            SignIn().Dispose();
            using (SiteClient site = new SiteClient(SiteClient.IXRINOSite))
            {
                JObject reply = site.Message("", "IXRINOAjaxMessage", "login", "username", "demo", "password", "wrong");
                Assert.Equal("Error", (string)reply["result"]);
                Assert.Contains("WM000001", (string)reply["message"]);
            }
        }

        [Fact]
        public void PanelHTMLAndRateGoThroughTheSignedInClient()
        {
            using (SiteClient site = SignIn())
            {
                string form = (string)site.Message("", "IXRINOAjaxMessage", "getPanelHTML", "model", "Motor", "fqn", "Motor.Vehicle",
                    "idPrefix", "v_", "mode", "edit", "data", "{\"Make\":\"Volvo\"}")["value"];
                Assert.Contains("<label for=\"v_Make\">Make</label><input type=\"text\" id=\"v_Make\" name=\"Make\" value=\"Volvo\" />", form);
                Assert.Equal("480.00", (string)site.Message("", "IXRINOAjaxMessage", "rate", "model", "Motor", "args", "{\"vehicles\":2}")["value"]);
                // The JSON carries a literal %25, and the panel must echo it unchanged in the
                // value attribute, so the form field is URL-decoded once and no more.
                Assert.Contains("value=\"A+B 100%25\"", (string)site.Message("", "IXRINOAjaxMessage", "getPanelHTML", "model", "Motor", "fqn", "Motor.Vehicle",
                    "idPrefix", "v_", "mode", "edit", "data", "{\"Make\":\"A+B 100%25\"}")["value"]);
            }
        }

        [Fact]
        public void UnrecognizedMessagesAreNamedAndPlainRequestsReachThePage()
        {
            using (SiteClient site = SignIn())
            {
                Assert.Equal("Unrecognized IXRINO Ajax Message: what", (string)site.Message("", "IXRINOAjaxMessage", "what")["message"]);
                // A post without the IXRINOAjaxMessage field falls through to the page's HTML
                // instead of a JSON reply.
                Assert.Contains("<h1>IXRINO services test page</h1>", site.Post("", "other", "x").Content.ReadAsStringAsync().Result);
            }
        }

        private static void SoapLordeRioSignsInAndRates()
        {
            ClientFrameworkTests.RegisterOnce(typeof(LordeRio).FullName, LordeRio.Create);
            // Signs in as the agent over SOAP to the service on port 8091 with user key k, and the
            // same key is passed again on each call below.
            ClientSession session = new ClientSession(typeof(LordeRio).FullName, "agent", "agent-pass", "k", "http://127.0.0.1:8091/IXRINO", WMServicesCallProtocol.SOAP);
            LordeRio client = session.ServiceClient as LordeRio;
            ServiceResult rate = client.Rate("Motor", "{\"drivers\":1,\"claims\":2}", "k");
            Assert.True("Success" == rate.Code, rate.Message);
            Assert.Equal("650.00", rate.Value);
            // An unknown form name comes back as result code WM000007 instead of an exception.
            Assert.Equal("WM000007", client.GetFormHTML("Motor", "No.Such", "", "edit", "", "k").Code);
        }

        [Fact]
        public void LordeRioOverSoapSignsInAndRates()
        {
            FreshDomain.Run(SoapLordeRioSignsInAndRates);
        }
    }
}
