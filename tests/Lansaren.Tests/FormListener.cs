/*
 * Starts an HTTP listener on a loopback port under the /svc/ prefix and serves it from one
 * background thread. That thread reads each POST body as a URL-encoded form, records its path and
 * fields in Requests under a lock, and replies with the UTF-8 text that the answer callback
 * returns for them. The constructor finds a port by briefly binding a TcpListener to port 0 and
 * reading the port the system gave it. Dispose closes the listener, which ends the serving loop.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace Lansaren.Tests
{
    /// <summary>
    /// An HTTP listener on 127.0.0.1 that records each form POST and answers it with the
    /// text the test gives for its path.
    /// </summary>
    public sealed class FormListener : IDisposable
    {
        private readonly HttpListener m_Listener = new HttpListener();
        private readonly Func<string, NameValueCollection, string> m_Answer;
        /// <summary>
        /// Serve adds to this list while holding a lock on the list itself, in the order the
        /// requests arrive.
        /// </summary>
        public readonly List<KeyValuePair<string, NameValueCollection>> Requests = new List<KeyValuePair<string, NameValueCollection>>();
        public readonly string Url;

        public FormListener(Func<string, NameValueCollection, string> answer)
        {
            m_Answer = answer;
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/svc/";
            m_Listener.Prefixes.Add(Url);
            m_Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                // Once Dispose has closed the listener, GetContext throws, and returning here ends
                // the serving thread.
                try { context = m_Listener.GetContext(); }
                catch (Exception) { return; }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                NameValueCollection form = HttpUtility.ParseQueryString(body);
                string path = context.Request.Url.AbsolutePath;
                lock (Requests) Requests.Add(new KeyValuePair<string, NameValueCollection>(path, form));
                byte[] reply = Encoding.UTF8.GetBytes(m_Answer(path, form));
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            m_Listener.Close();
        }
    }
}
