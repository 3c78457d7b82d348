using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Web;

namespace FreeTrial.Web
{
    /// <summary>
    /// An entry of the app manifest: a site file, or a page that is fetched rendered.
    /// </summary>
    public class ManifestFile
    {
        [JsonProperty("path", NullValueHandling = NullValueHandling.Ignore)]
        public string Path { get; private set; }

        [JsonProperty("url", NullValueHandling = NullValueHandling.Ignore)]
        public string Url { get; private set; }

        public static ManifestFile FromPath(string path)
        {
            return new ManifestFile { Path = path.Replace('\\', '/') };
        }

        public static ManifestFile FromUrl(string path)
        {
            return new ManifestFile { Url = path.Replace('\\', '/') };
        }

        public static ManifestFile FromResource(string name)
        {
            return FromPath("_resources/" + name);
        }

        /// <summary>
        /// The page at the virtual URL, rendered in this request.
        /// </summary>
        public static string GetContent(string url)
        {
            using (var writer = new StringWriter())
            {
                HttpContext.Current.Server.Execute(url, writer);
                return writer.ToString();
            }
        }

        /// <summary>
        /// The object that the config script assigns.
        /// </summary>
        public static JObject GetConfig(string configJS)
        {
            int start = configJS.IndexOf('{');
            return JObject.Parse(configJS.Substring(start, configJS.LastIndexOf('}') - start + 1));
        }
    }
}
