/*
 * Page that answers the DoLogin AJAX message through MessageHandler and otherwise renders
 * normally, reporting errors through the master page.
 */
using System;
using Lansaren.WorldModeler.Web.Lib;
namespace Lansaren.WorldModeler.Web.Account
{
    public partial class Login : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if(MessageHandler.IsMessage)
                    MessageHandler.Handle("DoLogin");
            }
            catch(Exception ex)
            {
                // Handle ends the response by aborting the request with an exception; for an AJAX
                // message that exception is ignored here.
                if(MessageHandler.IsMessage) return;
                (Master as WMWebApp).HandleException(ex);
            }
        }
    }
}
