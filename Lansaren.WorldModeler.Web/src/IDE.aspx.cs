/*
 * IDE page code-behind; its empty Page_Load leaves all output to the markup.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Lansaren.WorldModeler.Web.Lib;

namespace Lansaren.WorldModeler.Web
{
    public partial class IDE : System.Web.UI.Page
    {        
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
