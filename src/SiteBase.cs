/*
 * Wraps a static HTML page in a full document with a footer and an inline script that holds the
 * current settings.
 */
using Newtonsoft.Json;
using System.IO;
using System.Web;

namespace FreeTrial.Handlers
{
    /// <summary>
    /// Renders ~/pages/NAME from pages/NAME.html with the copyright footer and the config script
    /// that assigns the site's settings.
    /// </summary>
    public class SiteBase : IHttpHandler
    {
        public static string Copyright = "© 2026 FreeTrial";

        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            // Only the last path segment is used, so /pages/home maps to pages/home.html.
            string page = context.Server.MapPath("~/pages/" + Path.GetFileName(context.Request.CurrentExecutionFilePath) + ".html");
            if (!File.Exists(page))
            {
                throw new HttpException(404, "Page not found.");
            }
            // The settings are written on one line and passed as an argument, not inside the
            // format string, so their braces don't clash with string.Format placeholders.
            string settings = ApplicationServices.Current.DefaultSettings.ToString(Formatting.None);
            context.Response.Write(string.Format("<!DOCTYPE html>\n<html>\n<body>\n{0}<footer>{1}</footer><script >var __settings = {2};</script>\n</body>\n</html>\n",
                File.ReadAllText(page), Copyright, settings));
        }
    }
}
