namespace Lansaren.WorldModeler.Web
{
    public partial class WMWebApp
    {
        protected global::System.Web.UI.WebControls.ContentPlaceHolder HeadContentPlaceholder;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder BodyPlaceholder;
    }
}
