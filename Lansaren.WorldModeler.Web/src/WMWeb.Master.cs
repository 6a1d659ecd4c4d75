/*
 * Master page that keeps error HTML for content pages. It also offers static helpers for the
 * request's application paths and for writing a file, or each file of a folder, straight into the
 * response.
 */
using System;
using System.Security.Principal;
using System.Web;
using System.Web.SessionState;
using Lansaren.WorldModeler.Web.Lib;
using System.IO;

namespace Lansaren.WorldModeler.Web
{
    public partial class WMWebApp : System.Web.UI.MasterPage
    {
        /// <summary>
        /// Null until HandleException sets it; each call replaces the previous text.
        /// </summary>
        public string ErrorHTML = null;
        public void HandleException(Exception ex)
        {
            // Messages are HTML-encoded before they go into the markup.
            ErrorHTML = "An error occurred." 
                + "<br /><br />" + HttpUtility.HtmlEncode(ex.Message);
            if(ex.InnerException != null)
            {
                // The inner message sits in a FadeOut div right after the link text; clicking the
                // link sets that sibling's class to FadeIn.
                ErrorHTML += "<br /><br /><div class=\"_QLinkText\" onclick=\"this.nextSibling.className='FadeIn'\">" 
                    + "Click for Further Details:</div>"
                    + "<div class=\"FadeOut\">" + HttpUtility.HtmlEncode(ex.InnerException.Message) + "</div>";
            }
        }
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Virtual root of the application, for example "/" or "/app"; throws outside a request.
        /// </summary>
        public static string AppRoot
        {
            get
            {
                if (HttpContext.Current == null)
                    throw new Exception("ERROR: No HttpContext defined in WMWebApp.Home (see WMWebAppMaster.cs: get_AppRoot");
                return HttpContext.Current.Request.ApplicationPath;
            }
        }

        /// <summary>
        /// Physical folder of the application on disk, the same base that Include joins relative
        /// paths onto.
        /// </summary>
        public static string PhysicalRoot
        {
            get
            {
                if (HttpContext.Current == null)
                    throw new Exception("ERROR: No HttpContext defined in WMWebApp.Home (see WMWebAppMaster.cs: get_PhysicalRoot");
                return HttpContext.Current.Request.PhysicalApplicationPath;
            }
        }

        public static void WMLogo()
        {
            // Writes the SVG file's markup inline into the page.
            Include("Images/WMLogo.svg", filter: "*");
        }
        /// <summary>
        /// Includes a file or all the files in a folder.
        /// <br/>
        /// path: Absolute or relative path of file or filder to include.<br/>
        /// filter: If path is a folder, only files matching the filter are included. Default="*".
        /// </summary>
        /// <param name="path"></param>
        /// <param name="filter"></param>
        public static void Include(string path, string filter = "*")
        {
            if (HttpContext.Current == null
                || HttpContext.Current.Response == null
                || HttpContext.Current.Request == null)
            {
                // Outside a request there is nowhere to write, so nothing happens.
                return;
            }
            try
            {
                // A relative path is joined to the physical root, with slashes turned into
                // backslashes and doubled ones collapsed: "C:\site\" plus "Images/WMLogo.svg"
                // gives "C:\site\Images\WMLogo.svg".
                string localPath = !Path.IsPathRooted(path)
                    ? (HttpContext.Current.Request.PhysicalApplicationPath + path).Replace("/", "\\").Replace("\\\\", "\\")
                    : path;
                // A missing path throws here and ends in the inline error notice.
                FileAttributes attr = File.GetAttributes(localPath);
                if (attr.HasFlag(FileAttributes.Directory) || localPath.Contains("*") || localPath.Contains("?"))
                {
                    //isDirectory
                    string[] localPathList = Directory.GetFiles(localPath, filter);
                    // Directory.GetFiles lists only the folder's top level, so each recursive call
                    // receives a file, not a subfolder.
                    if (localPathList != null)
                        foreach (string p in localPathList)
                            Include(p, filter);
                }
                else
                    // Read into memory: Mono miscounts the Content-Length of a buffered page holding a file.
                    HttpContext.Current.Response.WriteFile(localPath, true);
            }
            catch (Exception ex)
            {
                // Failures never propagate; the page gets a red inline notice naming the path
                // instead.
                HttpContext.Current.Response.Write("<div style=\"color:red\">");
                HttpContext.Current.Response.Write("Could not include '" + path + "'. Details: " + ex.Message);
                if (ex.InnerException != null)
                    HttpContext.Current.Response.Write("<br />Further Details: " + ex.InnerException.Message);
                HttpContext.Current.Response.Write("</div>");
            }
        }
    }
}
