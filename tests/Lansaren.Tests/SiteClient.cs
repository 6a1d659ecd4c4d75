using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Lansaren.Tests
{
    /// <summary>
    /// A browser's part against a site that the start command runs: cookies, form posts, and
    /// the ASP.NET forms of a page posted back with some fields filled in.
    /// </summary>
    public sealed class SiteClient : IDisposable
    {
        public const string WorldModelerSite = "http://127.0.0.1:8080/";
        public const string IXRINOSite = "http://127.0.0.1:8081/";

        private readonly HttpClient m_Http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        private readonly string m_Site;

        public SiteClient(string site) { m_Site = site; }

        public HttpResponseMessage Post(string page, params string[] nameValuePairs)
        {
            List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
            for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
                fields.Add(new KeyValuePair<string, string>(nameValuePairs[i], nameValuePairs[i + 1]));
            return m_Http.PostAsync(m_Site + page, new FormUrlEncodedContent(fields)).Result;
        }

        /// <summary>
        /// Posts a message and reads its JSON reply.
        /// </summary>
        public JObject Message(string page, params string[] nameValuePairs)
        {
            return JObject.Parse(Post(page, nameValuePairs).Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Gets the page, then posts its form back with the button whose name ends with
        /// button and the fields whose names end with "$" + each given name filled in.
        /// Answers the final address and the body.
        /// </summary>
        public Tuple<string, string> PostBack(string page, string button, params string[] nameValuePairs)
        {
            string html = m_Http.GetStringAsync(m_Site + page).Result;
            List<string> fields = new List<string>();
            foreach (Match input in Regex.Matches(html, "<input[^>]*>"))
            {
                string name = Regex.Match(input.Value, "name=\"([^\"]*)\"").Groups[1].Value;
                if (name == "" || (input.Value.Contains("type=\"submit\"") && !name.EndsWith(button)))
                    continue;
                string value = WebUtility.HtmlDecode(Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value);
                for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
                    if (name.EndsWith("$" + nameValuePairs[i]))
                        value = nameValuePairs[i + 1];
                fields.Add(name);
                fields.Add(value);
            }
            HttpResponseMessage response = Post(page, fields.ToArray());
            return Tuple.Create(response.RequestMessage.RequestUri.AbsolutePath, response.Content.ReadAsStringAsync().Result);
        }

        public void Dispose() { m_Http.Dispose(); }
    }
}
