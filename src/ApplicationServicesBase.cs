using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

namespace FreeTrial.Services
{
    /// <summary>
    /// The site's settings (touch-settings.json), its home page, themes, stylesheets and scripts.
    /// </summary>
    public class ApplicationServicesBase
    {
        private static ApplicationServices _current = new ApplicationServices();

        public static ApplicationServices Current
        {
            get { return _current; }
        }

        public virtual string DisplayName
        {
            get { return "FreeTrial"; }
        }

        /// <summary>
        /// The settings, read again on the first request after touch-settings.json changes.
        /// </summary>
        public JObject DefaultSettings
        {
            get
            {
                JObject settings = (JObject)HttpRuntime.Cache["touch-settings.json"];
                if (settings == null)
                {
                    var dependency = new FolderCacheDependency(HttpRuntime.AppDomainAppPath, "touch-settings.json");
                    settings = JObject.Parse(File.ReadAllText(Path.Combine(HttpRuntime.AppDomainAppPath, "touch-settings.json")));
                    HttpRuntime.Cache.Insert("touch-settings.json", settings, dependency);
                }
                return settings;
            }
        }

        /// <summary>
        /// The token at a dotted path such as "ui.theme.name", or null when it is missing.
        /// </summary>
        public static JToken TryGetJsonProperty(JObject obj, string path)
        {
            return obj.SelectToken(path);
        }

        public string UserHomePageUrl()
        {
            return new Uri(HttpContext.Current.Request.Url, VirtualPathUtility.ToAbsolute(ApplicationServices.HomePageUrl)).AbsoluteUri;
        }

        public JObject UserThemes()
        {
            JObject settings = DefaultSettings;
            var themes = new JObject();
            themes["themes"] = TryGetJsonProperty(settings, "ui.themes");
            themes["accents"] = TryGetJsonProperty(settings, "ui.accents");
            return themes;
        }

        public IEnumerable<string> EnumerateTouchUIStylesheets()
        {
            string root = HttpRuntime.AppDomainAppPath;
            return Directory.EnumerateFiles(Path.Combine(root, "css"), "*.css", SearchOption.AllDirectories).Select(file => file.Substring(root.Length).Replace('\\', '/'));
        }

        public string AddScripts()
        {
            return JoinSiteFiles("js", "*.js");
        }

        public string AddStyleSheets()
        {
            return JoinSiteFiles("css", "*.css");
        }

        /// <summary>
        /// The text of the files directly in the site folder, joined in name order.
        /// </summary>
        private static string JoinSiteFiles(string siteFolder, string pattern)
        {
            IEnumerable<string> files = Directory.GetFiles(Path.Combine(HttpRuntime.AppDomainAppPath, siteFolder), pattern).OrderBy(file => file, StringComparer.Ordinal);
            return string.Join("\n", files.Select(File.ReadAllText));
        }
    }
}
