/*
 * ASP.NET page that passes every page load straight to IXRINOAjaxHandler.Handle, with no other
 * logic.
 */
using System;
using IXRINO.WebServices.Client;

namespace IXRINO.WebServices.Server.Sample
{
    public class IXRINOTestPage : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            IXRINOAjaxHandler.Handle();
        }
    }
}
