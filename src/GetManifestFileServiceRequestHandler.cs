/*
 * Serves one client file named by the "file" argument, writing its body straight to the HTTP
 * response and then ending it. The path is normalized to backslashes and checked in turn against
 * generated files (the host config script and the add-on script and stylesheet), embedded
 * resources under a "_resources" prefix, HTML pages rendered through ManifestFile, and finally
 * physical files. IsSiteFile limits those physical files to a few site folders and the settings
 * file. Ending the response raises a thread abort, which HandleException turns into a null result
 * so the body already written stands.
 */
using FreeTrial.Handlers;
using FreeTrial.Data;
using FreeTrial.Web;
using FreeTrial.Web.UI;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace FreeTrial.Services 
{
    public class GetManifestFileServiceRequestHandler : ServiceRequestHandler
    {
        public override bool RequiresAuthentication 
        {
            get { return true; }
        }

        public override object HandleRequest(DataControllerService service, JObject args)
        {
            var response = HttpContext.Current.Response;

            string file = (string)args["file"];
            if (string.IsNullOrEmpty(file)) 
            {
                throw new System.Web.HttpException(400, "File argument is required.");
            }

            // Normalizing to backslashes lets every comparison below use one separator, so
            // "js/host/config.js" and "js\host\config.js" take the same branch.
            file = file.Replace('/', '\\');
            if (file == "js\\host\\config.js")
            {
                response.Write(GetManifestServiceRequestHandler.GetConfigJS());
            }
            else if (file.StartsWith("_resources\\"))
            {
                // 11 is the length of the "_resources\" prefix, so "_resources\app.css" becomes
                // "app.css"; a resource that cannot be found gives a 404.
                string resourceFile = file.Substring(11);

                using (Stream stream = ControllerConfigurationUtility.GetResourceStream(resourceFile))
                {
                    if (stream != null)
                    {
                        stream.CopyTo(response.OutputStream);
                    }
                    else
                    {
                        throw new System.Web.HttpException(404, "File does not exist.");
                    }
                }
            }
            else if (file == "js\\daf\\add.min.js")
            {
                response.Write(FreeTrial.ApplicationServices.Current.AddScripts());
            }
            else if (file == "css\\daf\\add.min.css")
            {
                response.Write(FreeTrial.ApplicationServices.Current.AddStyleSheets());
            }            
            else if (Path.GetExtension(file).StartsWith(".htm"))
            {
                // The path is cut at its first dot and turned back into an app-relative URL, so
                // "pages\home.html" is rendered from "~/pages/home".
                response.Write(ManifestFile.GetContent(@"~/" + file.Substring(0, file.IndexOf('.')).Replace('\\', '/')));
            }
            else
            {
                string localFile = HttpContext.Current.Server.MapPath("~/" + file.Replace('\\', '/'));
                if (IsSiteFile(localFile) && File.Exists(localFile))
                {
                    // Only the touch theme stylesheet is rewritten: quoted font URLs that climb
                    // two folders are shortened to one before the material icon font is
                    // configured.
                    if (file.Contains("touch-theme.css"))
                    {
                        string content = File.ReadAllText(localFile);
                        content = Regex.Replace(content, @"'../../fonts/", @"'../fonts/");
                        content = StylesheetGenerator.ConfigureMaterialIconFont(content);

                        response.Write(content);
                    }
                    else
                    {
                        using (FileStream fs = File.OpenRead(localFile))
                        {
                            fs.CopyTo(response.OutputStream);
                        }
                    }
                }
                else
                {
                    throw new System.Web.HttpException(404, string.Format("File {0} does not exist.", localFile));
                }
            }
            response.End();
            return null;
        }

        /// <summary>
        /// Accepts a mapped path only if, after GetFullPath resolves any "..", it is the root
        /// touch-settings.json or lies inside the css, js, fonts, images or pages folder. So
        /// "js\..\web.config" resolves to the site root and is rejected. All comparisons ignore
        /// case.
        /// </summary>
        private static bool IsSiteFile(string localFile)
        {
            string basePath = Path.GetFullPath(HttpContext.Current.Server.MapPath("~/"));
            string fullPath = Path.GetFullPath(localFile);
            if (fullPath.Equals(Path.Combine(basePath, "touch-settings.json"), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            foreach (string folder in new string[] { "css", "js", "fonts", "images", "pages" })
            {
                // The trailing separator keeps a sibling folder such as "cssold" from matching the
                // "css" prefix.
                string folderPath = Path.Combine(basePath, folder) + Path.DirectorySeparatorChar;
                if (fullPath.StartsWith(folderPath, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public override object HandleException(JObject args, Exception ex)
        {
            if (ex is System.Threading.ThreadAbortException)
            {
                return null;
            }
            else
            {
                throw ex;
            }
        }
    }
}
