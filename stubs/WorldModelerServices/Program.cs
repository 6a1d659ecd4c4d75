// Stand-in for the WorldModeler and IXRINO services: serves Services.cs over SOAP (WCF,
// BasicHttpBinding) and over REST (form POSTs answered with the ServiceResult as JSON), on
// 127.0.0.1. Usage: mono WorldModelerServicesStandIn.exe [soapPort restPort]
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Web;
using IXRINO.WebServices.Client.SOAP;
using Lansaren.WorldModeler.Services.Client.SOAP;
using Newtonsoft.Json;

namespace WorldModelerServicesStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Settings are read before System.Web is used: under Mono it changes where they come from.
            string soapPort = args.Length > 1 ? args[0] : ConfigurationManager.AppSettings["SoapPort"];
            string restPort = args.Length > 1 ? args[1] : ConfigurationManager.AppSettings["RestPort"];
            Store.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DataFile"]));

            string soapBase = "http://127.0.0.1:" + soapPort + "/";
            Open(typeof(WMServices), typeof(IWMServices), soapBase + "WMServices");
            Open(typeof(IXRINOServices), typeof(IRFMWebService), soapBase + "IXRINO");

            HttpListener rest = new HttpListener();
            rest.Prefixes.Add("http://127.0.0.1:" + restPort + "/");
            rest.Start();
            Console.WriteLine("Stand-in services: SOAP " + soapBase + "{WMServices,IXRINO}, REST http://127.0.0.1:" + restPort + "/{WMServices,IXRINO}/<operation>");
            while (true)
            {
                HttpListenerContext context = rest.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private static void Open(Type service, Type contract, string address)
        {
            ServiceHost host = new ServiceHost(service, new Uri(address));
            host.AddServiceEndpoint(contract, new BasicHttpBinding(), "");
            host.Open();
        }

        /// <summary>
        /// REST field names that the clients send for a parameter of another name.
        /// </summary>
        private static readonly NameValueCollection m_Aliases = new NameValueCollection
        {
            { "user", "username" }, { "authorizationToken", "authToken" }, { "modelToken", "model" }
        };

        /// <summary>
        /// A POST to /WMServices/Op or /IXRINO/Op calls Op with the form fields of its parameter
        /// names; an empty field is null.
        /// </summary>
        private static void Answer(HttpListenerContext context)
        {
            try
            {
                string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                object service = path[0] == "WMServices" ? new WMServices() : path[0] == "IXRINO" ? (object)new IXRINOServices() : null;
                MethodInfo operation = service == null || path.Length != 2 ? null : service.GetType().GetMethod(path[1]);
                if (operation == null)
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
                object[] values = operation.GetParameters().Select(p =>
                {
                    string value = form[p.Name] ?? (m_Aliases[p.Name] == null ? null : form[m_Aliases[p.Name]]);
                    value = string.IsNullOrEmpty(value) ? null : value;
                    return p.ParameterType == typeof(bool) ? (object)bool.Parse(value ?? "false") : value;
                }).ToArray();
                ServiceResult result = (ServiceResult)operation.Invoke(service, values);
                // HTML-escaped JSON: the client HTML-decodes the whole reply.
                byte[] reply = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result,
                    new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml }));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(reply, 0, reply.Length);
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = 500;
                Console.Error.WriteLine(ex);
            }
            finally
            {
                context.Response.Close();
            }
        }
    }
}
