/*
 * Receives AJAX requests named by the IXRINOAjaxMessage request parameter, runs login, form-HTML
 * or rating calls against an IXRINO service client, and answers with a small JSON object. Handle
 * dispatches on the message, wraps the string result or any exception as JSON, and ends the
 * response. The login message stores a ClientSession in the ASP.NET session under IXRINO_SESSION;
 * getPanelHTML and rate read the client back from there, so login has to succeed in the same
 * session first.
 */
using System;
using System.Web;
using Lansaren.WorldModeler;
using Lansaren.WorldModeler.Web.Lib;
using Lansaren.WorldModeler.Services.Client;
using Lansaren.WorldModeler.Services.Client.SOAP;
using Newtonsoft.Json;
using IXRINO.WebServices.Client;

namespace IXRINO.WebServices.Client
{
    public static class IXRINOAjaxHandler
    {
        /// <summary>
        /// Request.Params covers query string, form, cookies and server variables, already
        /// URL-decoded. A missing key gives null.
        /// </summary>
        static string UrlParam(string key)
        {
            return HttpContext.Current.Request.Params[key];
        }

        /// <summary>
        /// Reads the session stored by DoLogin; without a prior login the lookup gives null,
        /// dereferencing it throws, and Handle reports that as an error JSON.
        /// </summary>
        static LordeRio _IXRINOServiceClient
        {
            get
            {
                ClientSession session = HttpContext.Current.Session["IXRINO_SESSION"] as ClientSession;
                return session.ServiceClient as LordeRio;
            }
        }

        public static void Handle()
        {
            HttpResponse oResponse = HttpContext.Current.Response;
            HttpRequest oRequest = HttpContext.Current.Request;

            // Returns without touching the response when the message parameter is absent, so other
            // requests pass through unchanged.
            if (oRequest == null || string.IsNullOrEmpty(UrlParam("IXRINOAjaxMessage"))) return;
            try
            {
                string result = "";
                oResponse.Clear();
                string message = UrlParam("IXRINOAjaxMessage");
                if (string.IsNullOrEmpty(message))
                    throw WMErrors.Exception(14);

                switch(message)
                {
                    case "login":
                        result = DoLogin();
                        break;
                    case "getPanelHTML":
                        result = _IXRINOServiceClient.GetFormHTML(
                                UrlParam("model"),
                                UrlParam("fqn"),
                                UrlParam("idPrefix"),
                                UrlParam("mode"),
                                UrlParam("data"),
                                UrlParam("userKey")
                        ).Value;
                        break;
                    case "rate":
                        result = _IXRINOServiceClient.Rate(
                                UrlParam("model"),
                                UrlParam("args"),
                                UrlParam("userKey")
                        ).Value;
                        break;
                    default:
                        throw new Exception("Unrecognized IXRINO Ajax Message: " + message);
                }

                // The result is serialized as a JSON string literal, so quotes and newlines in
                // returned HTML are escaped; a null Value becomes null.
                oResponse.Write("{\"result\":\"Success\", \"value\":" + JsonConvert.SerializeObject(result) + "}");
            }
            catch (Exception eX)
            {
                // An inner exception's message is appended after a newline only when one exists
                // and is non-empty.
                oResponse.Write("{\"result\":\"Error\",\n\"code\":\"" + ErrorCode.GetCodeFromException(eX) + "\",\n\"message\":" + JsonConvert.SerializeObject(eX.Message + (eX.InnerException == null || string.IsNullOrEmpty(eX.InnerException.Message) ? "" : "\nFurther Information: " + eX.InnerException.Message)) + "}");
            }
            // Runs after both branches and ends the ASP.NET response, so nothing later in the
            // pipeline writes after the JSON.
            oResponse.End();
        }

        /// <summary>
        /// Registers the LordeRio factory under its full type name once, then builds a session from
        /// the request credentials. The session is stored before Authenticate runs, so it stays in
        /// place even when the result code is not Success.
        /// </summary>
        static string DoLogin()
        {
            string serviceLookupKey = typeof(LordeRio).FullName;
            if (!WMServicesClientFactory.IsRegistered(serviceLookupKey))
                WMServicesClientFactory.RegisterType(serviceLookupKey, LordeRio.Create);

            ClientSession session = new ClientSession(serviceLookupKey, UrlParam("username"), UrlParam("password"),  UrlParam("userkey"));
            LordeRio serviceClient = session.ServiceClient as LordeRio;
            HttpContext.Current.Session["IXRINO_SESSION"] = session;
            ServiceResult serviceResult = serviceClient.Authenticate(UrlParam("username"), UrlParam("password"), UrlParam("userkey"));
            if(serviceResult.Code != "Success")
                ErrorCode.ThrowException(serviceResult.Code, null);
            return serviceResult.Value;
        }
    }
}
