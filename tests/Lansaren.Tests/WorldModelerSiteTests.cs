/*
 * Drives the WorldModeler site through SiteClient, posting named AJAX actions to pages and reading
 * JSON replies whose result is Success or Error and whose value holds the payload. Most tests
 * first call SignIn, which logs in as the demo user and returns the app model token. Later
 * messages on the same client pass that token as their model argument. A fresh client that skips
 * sign-in is refused, so the session lives with each client. Value, ParamTable and ParamValue
 * unwrap replies and pick rows, while the account test uses PostBack on the registration and
 * password pages.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lansaren.Tests
{
    /// <summary>
    /// The WorldModeler site's jobs over HTTP, as the start command runs it.
    /// </summary>
    public class WorldModelerSiteTests
    {
        /// <summary>
        /// Page that model actions are posted to; sign-in and account changes go to the Account
        /// pages instead.
        /// </summary>
        private const string Load = "Load.aspx";

        /// <summary>
        /// Signs in as the stand-in's demo user; answers the client and the app model token.
        /// </summary>
        private static SiteClient SignIn(out string appModelToken)
        {
            SiteClient site = new SiteClient(SiteClient.WorldModelerSite);
            // After the page come the handler and the action name, then alternating parameter
            // names and values.
            JObject reply = site.Message("Account/Login.aspx", "WMAjaxMessage", "DoLogin", "UserName", "demo", "Password", "demo-pass");
            Assert.Equal("Success", (string)reply["result"]);
            // The value is a JSON string whose text is itself JSON, so it is parsed twice: first
            // to the string, then to the object inside it.
            JObject info = JObject.Parse(JToken.Parse((string)reply["value"]).Value<string>());
            Assert.Equal("demo", (string)info["username"]);
            // Callers pass this token as the model argument to reach the model loaded for this
            // session.
            appModelToken = (string)info["appmodeltoken"];
            return site;
        }

        private static string Value(JObject reply)
        {
            // A non-Success reply fails the test with the server's message as the assertion text;
            // otherwise the raw value string is returned.
            Assert.True("Success" == (string)reply["result"], (string)reply["message"]);
            return (string)reply["value"];
        }

        private static JObject ParamTable(SiteClient site, string model, string table)
        {
            // The value is JSON text holding a columns array and a data array.
            return JObject.Parse(Value(site.Message(Load, "WMAjaxMessage", "GetParamTable", "model", model, "tablename", table)));
        }

        private static string ParamValue(JObject table, int id)
        {
            // First throws when no row has the id, which fails the test.
            return (string)table["data"].First(r => (int)r["id"] == id)["paramvalue"];
        }

        [Fact]
        public void SignInAnswersTheSessionAndAWrongPasswordIsRefused()
        {
            string token;
            // Disposes the signed-in client as soon as the token is checked.
            using (SignIn(out token))
                Assert.NotEmpty(token);
            // A separate client keeps the refused login apart from the earlier session.
            using (SiteClient site = new SiteClient(SiteClient.WorldModelerSite))
            {
                JObject reply = site.Message("Account/Login.aspx", "WMAjaxMessage", "DoLogin", "UserName", "demo", "Password", "wrong");
                Assert.Equal("Error", (string)reply["result"]);
                Assert.Contains("WM000001", (string)reply["message"]);
            }
        }

        [Fact]
        public void ParamTablesFollowTheUsersGridSettings()
        {
            string token;
            using (SiteClient site = SignIn(out token))
            {
                // The column list uses display names (Value, Shown), but data rows keep field
                // names, so visibility is read as visible.
                JObject display = ParamTable(site, token, "DISPLAY_PARAMS");
                string[] columns = display["columns"].Select(c => (string)c["name"]).ToArray();
                Assert.Equal(new[] { "id", "paramname", "Value", "Shown" }, columns);
                Assert.True((bool)display["columns"][2]["editable"]);
                Assert.Equal(JTokenType.Boolean, display["data"][0]["visible"].Type);

                JObject settings = ParamTable(site, token, "DISPLAY_GRID_COLUMN_SETTINGS");
                // The settings table hides its userid column and has five rows for the demo user.
                Assert.DoesNotContain("userid", settings["columns"].Select(c => (string)c["name"]));
                Assert.Equal(5, settings["data"].Count());
            }
        }

        [Fact]
        public void UpdateParamTableChangesTheLoadedModel()
        {
            string token;
            using (SiteClient site = SignIn(out token))
            {
                // A full row for id 2 is sent as JSON object text, and the reply value is "1".
                string row = "{\"id\":2,\"paramname\":\"DateFormat\",\"paramvalue\":\"yyyy-MM-dd\",\"visible\":false}";
                Assert.Equal("1", Value(site.Message(Load, "WMAjaxMessage", "UpdateParamTable", "model", token, "tablename", "DISPLAY_PARAMS", "tabledata", row)));
                JObject display = ParamTable(site, token, "DISPLAY_PARAMS");
                Assert.Equal("yyyy-MM-dd", ParamValue(display, 2));
                // Reads visibility by position, so the row with id 2 is expected second.
                Assert.False((bool)display["data"][1]["visible"]);
            }
        }

        [Fact]
        public void SaveModelStoresTheLoadedModelForTheNextLoad()
        {
            string token;
            using (SiteClient site = SignIn(out token))
            {
                // A unique theme means a match after reload can only come from this save.
                string theme = "Theme-" + Guid.NewGuid().ToString("N");
                // Only id and paramvalue are sent for row 3.
                Value(site.Message(Load, "WMAjaxMessage", "UpdateParamTable", "model", token, "tablename", "DISPLAY_PARAMS",
                    "tabledata", "{\"id\":3,\"paramvalue\":\"" + theme + "\"}"));
                // LoadModel answers a new token that addresses a freshly loaded copy, and this
                // token is used as the model for ParamTable.
                string[] load = { "WMAjaxMessage", "LoadModel", "model", "WM APP Basic Framework", "repository", "WMCORE" };
                // Before SaveModel, a fresh load must not show the edit, so the update touched
                // only the session's model.
                Assert.NotEqual(theme, ParamValue(ParamTable(site, Value(site.Message(Load, load)), "DISPLAY_PARAMS"), 3));

                // SaveModel answers the saved model's name.
                Assert.Equal("WM APP Basic Framework", Value(site.Message(Load, "WMAjaxMessage", "SaveModel", "model", token)));
                Assert.Equal(theme, ParamValue(ParamTable(site, Value(site.Message(Load, load)), "DISPLAY_PARAMS"), 3));
            }
        }

        [Fact]
        public void TestRateComputesThePremiumAndNeedsFactors()
        {
            string token;
            using (SiteClient site = SignIn(out token))
            {
                // With drivers 2 and claims 1 the premium comes back as text with two decimals,
                // "450.00". Leaving out args gives an Error reply with WM000015.
                Assert.Equal("450.00", Value(site.Message(Load, "WMAjaxMessage", "TestRate", "model", token, "args", "{\"drivers\":2,\"claims\":1}")));
                JObject reply = site.Message(Load, "WMAjaxMessage", "TestRate", "model", token);
                Assert.Equal("Error", (string)reply["result"]);
                Assert.Contains("WM000015", (string)reply["message"]);
            }
        }

        [Fact]
        public void TestDataSourceOpensASqliteFileAndRefusesAnUnknownType()
        {
            string token;
            // A random name in the temp folder, so the file cannot exist before the test.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            using (SiteClient site = SignIn(out token))
            {
                // Opening the connection creates the file, and the reply value is "True".
                Assert.Equal("True", Value(site.Message(Load, "WMAjaxMessage", "TestDataSource", "DSType", "Mono.Data.Sqlite", "ConnectData", "Data Source=" + file + ";Version=3")));
                Assert.True(File.Exists(file));
                JObject reply = site.Message(Load, "WMAjaxMessage", "TestDataSource", "DSType", "No.Such.Provider", "ConnectData", "x");
                Assert.Contains("WM000029", (string)reply["message"]);
            }
            File.Delete(file);
        }

        [Fact]
        public void GetFormHTMLAndInitializeInstanceAnswerTheEntityForm()
        {
            string token;
            using (SiteClient site = SignIn(out token))
            {
                // In review mode the input is readonly, its id carries the ph_ prefix but its name
                // does not, and the & in the data is HTML-encoded.
                string form = Value(site.Message(Load, "WMAjaxMessage", "GetFormHTML", "FQN", "Policy.Holder", "Model", "WM APP Basic Framework",
                    "IdPrefix", "ph_", "Mode", "review", "Data", "{\"FirstName\":\"Ann & Bo\"}"));
                Assert.Contains("data-wm-entity=\"Policy.Holder\"", form);
                Assert.Contains("<label for=\"ph_FirstName\">First name</label>", form);
                Assert.Contains("id=\"ph_FirstName\" name=\"FirstName\" value=\"Ann &amp; Bo\" readonly=\"readonly\"", form);
                // In edit mode "1+1 %25" comes back unchanged, so the value is not URL-decoded.
                Assert.Contains("value=\"1+1 %25\"", Value(site.Message(Load, "WMAjaxMessage", "GetFormHTML", "FQN", "Policy.Holder", "Model", "WM APP Basic Framework",
                    "IdPrefix", "ph_", "Mode", "edit", "Data", "{\"LastName\":\"1+1 %25\"}")));

                // A new Policy.Holder instance renders Vehicles with the value 1.
                string instance = Value(site.Message(Load, "WMAjaxMessage", "InitializeInstance", "fqn", "Policy.Holder"));
                Assert.Contains("id=\"Vehicles\" name=\"Vehicles\" value=\"1\" />", instance);
                Assert.Contains("WM000007", (string)site.Message(Load, "WMAjaxMessage", "InitializeInstance", "fqn", "No.Such")["message"]);
            }
        }

        [Fact]
        public void UnknownMessagesAndMessagesBeforeSignInAreRefused()
        {
            string token;
            using (SiteClient site = SignIn(out token))
                Assert.Contains("Unknown AJAX action request 'NoSuchMessage'", (string)site.Message(Load, "WMAjaxMessage", "NoSuchMessage")["message"]);
            using (SiteClient site = new SiteClient(SiteClient.WorldModelerSite))
                Assert.Equal("WM000086", (string)site.Message(Load, "WMAjaxMessage", "TestRate", "args", "{}")["code"]);
        }

        [Fact]
        public void RegisterThenChangePassword()
        {
            // Eight hex characters from a new GUID keep user names apart across runs.
            string user = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (SiteClient site = new SiteClient(SiteClient.WorldModelerSite))
            {
                // PostBack answers the final path and the page HTML. "/" shows registration
                // redirected to the root, whose page contains the model diagram.
                Tuple<string, string> registered = site.PostBack("Account/Register.aspx", "StepNextButtonButton",
                    "UserName", user, "Password", "first-pass", "ConfirmPassword", "first-pass");
                Assert.Equal("/", registered.Item1);
                Assert.Contains("model-diagram", registered.Item2);

                Tuple<string, string> wrongOld = site.PostBack("Account/ChangePassword.aspx", "ChangePasswordPushButton",
                    "CurrentPassword", "not-the-pass", "NewPassword", "second-pass", "ConfirmNewPassword", "second-pass");
                // A wrong current password leaves the password unchanged.
                Assert.Contains("Password incorrect", wrongOld.Item2);
                Tuple<string, string> changed = site.PostBack("Account/ChangePassword.aspx", "ChangePasswordPushButton",
                    "CurrentPassword", "first-pass", "NewPassword", "second-pass", "ConfirmNewPassword", "second-pass");
                Assert.Contains("Your password has been changed", changed.Item2);
                // After the change the first password is no longer accepted as current.
                Assert.Contains("Password incorrect", site.PostBack("Account/ChangePassword.aspx", "ChangePasswordPushButton",
                    "CurrentPassword", "first-pass", "NewPassword", "third-pass", "ConfirmNewPassword", "third-pass").Item2);
            }
            // A separate client registering the same user name is refused.
            using (SiteClient other = new SiteClient(SiteClient.WorldModelerSite))
                Assert.Contains("Please enter a different user name", other.PostBack("Account/Register.aspx", "StepNextButtonButton",
                    "UserName", user, "Password", "other-pass", "ConfirmPassword", "other-pass").Item2);
        }
    }
}
