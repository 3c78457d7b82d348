/*
 * Builds the JSON manifest that a client host reads: name, versions, home page, icon, theme
 * settings and, for authenticated requests only, the embedded config script plus lists of files to
 * cache and of scripts and stylesheets to load. The file lists come from the site folders, from
 * fixed generated entries and from the standard script set. That script set is read under a lock
 * while the global combined-script flag is temporarily forced on. GetConfigJS extracts the config
 * script from the rendered home page and is also called by the file handler that serves individual
 * manifest entries.
 */
using FreeTrial.Web;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace FreeTrial.Services 
{
    public class GetManifestServiceRequestHandler : ServiceRequestHandler
    {
        private static object _combinedScriptLock = new object();

        public override object HandleRequest(DataControllerService service, JObject args)
        {
            ApplicationServices app = ApplicationServicesBase.Current;
            var manifest = new JObject();
            JObject settings = app.DefaultSettings;

            manifest["name"] = ApplicationServicesBase.TryGetJsonProperty(settings, "appName");
            // When the settings carry no appName, the application's display name is used instead.
            if (string.IsNullOrEmpty((string)manifest["name"]))
            {
                manifest["name"] = app.DisplayName;
            }
            manifest["appVersion"] = ApplicationServices.Version;
            manifest["hostVersion"] = ApplicationServices.HostVersion;
            manifest["copyright"] = FreeTrial.Handlers.SiteBase.Copyright;
            manifest["home"] = app.UserHomePageUrl();
            manifest["icon"] = ApplicationServicesBase.TryGetJsonProperty(settings, "host.icon");
            manifest["color"] = ApplicationServicesBase.TryGetJsonProperty(settings, "host.color");
            manifest["image"] = ApplicationServicesBase.TryGetJsonProperty(settings, "host.image");
            manifest["description"] = ApplicationServicesBase.TryGetJsonProperty(settings, "host.description");
            manifest["defaultTheme"] = ApplicationServicesBase.TryGetJsonProperty(settings, "ui.theme.name");
            manifest["defaultAccent"] = ApplicationServicesBase.TryGetJsonProperty(settings, "ui.theme.accent");

            JObject themeDef = app.UserThemes();
            manifest["themes"] = themeDef["themes"];
            manifest["accents"] = themeDef["accents"];
                        
            // Anonymous callers still get the descriptive fields above, but no config and no file
            // lists.
            if (HttpContext.Current.Request.IsAuthenticated)
            {
                List<ManifestFile> files = new List<ManifestFile>();
                List<ManifestFile> required = new List<ManifestFile>();

                AddSiteFiles(files, "css");
                AddSiteFiles(files, "js");
                AddSiteFiles(files, "fonts");
                AddSiteFiles(files, "images");
                AddSiteFiles(files, "pages");

                // These are added explicitly because the file handler produces the first two on
                // request, and touch-settings.json sits in the site root, outside the folders that
                // are scanned.
                files.Add(ManifestFile.FromPath("js/daf/add.min.js"));
                files.Add(ManifestFile.FromPath("css/daf/add.min.css"));
                files.Add(ManifestFile.FromPath("touch-settings.json"));

                string configJS = GetConfigJS();

                manifest["config"] = ManifestFile.GetConfig(configJS);

                // The global combined-script flag is forced on so StandardScripts yields the
                // combined set, then restored afterwards, even when the loop throws. The lock keeps
                // concurrent requests from saving each other's forced value.
                lock (_combinedScriptLock)
                {
                    bool enableCombinedScript = AquariumExtenderBase.EnableCombinedScript;
                    AquariumExtenderBase.EnableCombinedScript = true;
                    try
                    {
                        foreach (var script in AquariumExtenderBase.StandardScripts(true))
                        {
                            // Scripts with a path are only marked as required. Resource scripts,
                            // which no folder scan can find, are also added to the cache list.
                            if (!string.IsNullOrEmpty(script.Path))
                            {
                                required.Add(ManifestFile.FromPath(script.Path));
                            }
                            else
                            {
                                ManifestFile file = ManifestFile.FromResource(script.Name);
                                files.Add(file);
                                required.Add(file);
                            }
                        }
                    }
                    finally
                    {
                        AquariumExtenderBase.EnableCombinedScript = enableCombinedScript;
                    }
                }

                JObject require = new JObject();
                manifest["require"] = require;

                require["js"] = JArray.FromObject(required);


                // Reusing the list is fine because JArray.FromObject has already serialized its
                // contents into the "js" array.
                required.Clear();
                foreach (string file in app.EnumerateTouchUIStylesheets())
                {
                    if (!Path.GetFileName(file).StartsWith("touch-theme"))
                    {
                        required.Add(ManifestFile.FromPath(file));
                    }
                }

                require["css"] = JArray.FromObject(required);
                manifest["files"] = JArray.FromObject(files);
            }

            return manifest;
        }

        public override object HandleException(JObject args, Exception ex)
        {
            throw ex;
        }

        /// <summary>
        /// Adds every file under the given site folder, recursively, as a path relative to the site
        /// root. A name with a culture segment before its extension, such as "strings.de.js" or
        /// "help.fr-CA.html", is kept only when that segment equals the current UI culture name.
        /// With culture "de", the first stays and the second is skipped. Names without such a
        /// segment are always kept.
        /// </summary>
        private void AddSiteFiles(List<ManifestFile> files, string siteFolder)
        {
            string basePath = HttpContext.Current.Server.MapPath("~/");

            foreach (string filePath in Directory.EnumerateFiles(Path.Combine(basePath, siteFolder), "*.*", SearchOption.AllDirectories))
            {
                Match cultureMatch = Regex.Match(filePath, @"\.(?'Culture'\w\w(-\w\w)?)\.(\w+)$");
                if (cultureMatch.Success && cultureMatch.Groups["Culture"].Value != Thread.CurrentThread.CurrentUICulture.Name)
                    continue;

                string path = filePath.Substring(basePath.Length);

                // The extension is compared in lower case, so "Index.HTML" also becomes a URL
                // entry, while ".htm" files are listed by path.
                if (Path.GetExtension(filePath).ToLower().Equals(".html"))
                {
                    files.Add(ManifestFile.FromUrl(path));
                }
                else
                {
                    files.Add(ManifestFile.FromPath(path));
                }
            }
        }

        /// <summary>
        /// Renders the home page and returns the body of the first script block that directly
        /// follows the closing footer tag, matched lazily up to the next &lt;/script&gt;. A page
        /// without that block throws.
        /// </summary>
        public static string GetConfigJS()
        {
            string content = ManifestFile.GetContent(ApplicationServices.HomePageUrl);
            Match match = Regex.Match(content, @"</footer><script >\s*(?'Config'[\S\s]+?)</script>");
            if (!match.Success)
            {
                throw new Exception("Home Page failed to process.");
            }
            return match.Groups["Config"].Value;
        }

        public override string[] AllowedMethods
        {
            get { return new string[] { "GET", "POST" }; }
        }
    }
}
