/*
 * User control code-behind; its empty Page_Load leaves output to the markup.
 */
using System;
using System.Web.UI;

namespace Lansaren.WorldModeler.Web.Views
{
    public partial class ModelDiagramView : System.Web.UI.UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
