/*
 * Exercises the running site end to end: the manifest for anonymous and signed-in callers, the
 * entries the file service generates or refuses, the dispatcher's error codes and live reload of
 * the settings file. All tests share one SiteFixture, so the settings test puts back the file it
 * edits.
 */
using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace FreeTrial.Tests
{
    public class SiteTests : IClassFixture<SiteFixture>
    {
        private readonly SiteFixture _site;

        public SiteTests(SiteFixture site)
        {
            _site = site;
        }

        private JObject Manifest(bool signedIn)
        {
            // Sent without a body, so as a GET.
            return JObject.Parse(_site.Send(signedIn ? _site.SignedIn : _site.Anonymous, "services/getmanifest").Content.ReadAsStringAsync().Result);
        }

        private HttpResponseMessage FileResponse(string file)
        {
            // Always posts as the signed-in client, with the JSON argument file.
            return _site.Send(_site.SignedIn, "services/getmanifestfile", new JObject { ["file"] = file }.ToString());
        }

        private string File(string file)
        {
            HttpResponseMessage response = FileResponse(file);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        private static string SiteFile(string path)
        {
            // Expected contents come from the src folder under the repository root.
            return System.IO.File.ReadAllText(Path.Combine(SiteFixture.Root, "src", path));
        }

        [Fact]
        public void AnonymousManifestHasSettingsOnly()
        {
            JObject manifest = Manifest(false);
            Assert.Equal("FreeTrial Demo", (string)manifest["name"]);
            Assert.Equal("Light", (string)manifest["defaultTheme"]);
            Assert.Equal(new[] { "Aquarium", "Citrus" }, manifest["accents"].ToObject<string[]>());
            Assert.EndsWith("/pages/home", (string)manifest["home"]);
            // The ?? chain is null only when all three are missing.
            Assert.Null(manifest["files"] ?? manifest["config"] ?? manifest["require"]);
        }

        [Fact]
        public void SignedInManifestListsFilesThatAnswer()
        {
            JObject manifest = Manifest(true);
            Assert.Equal("FreeTrial Demo", (string)manifest["config"]["appName"]);
            string[] js = manifest["require"]["js"].Select(entry => (string)entry["path"]).ToArray();
            Assert.Contains("js/daf/touch-ui.js", js);
            // Embedded resources appear under the _resources/ prefix.
            Assert.Contains("_resources/touch-core.js", js);
            Assert.Equal(new[] { "css/site.css" }, manifest["require"]["css"].Select(entry => (string)entry["path"]));
            // Each entry carries either path or url, and url entries are pages that are fetched
            // rendered.
            string[] files = manifest["files"].Select(entry => (string)(entry["path"] ?? entry["url"])).ToArray();
            Assert.Contains("pages/about.html", manifest["files"].Select(entry => (string)entry["url"]));
            Assert.Contains("fonts/MaterialIcons.woff2", files);
            Assert.Contains("touch-settings.json", files);
            // Every listed file and script must answer 200 through the file service.
            foreach (string file in files.Concat(js))
            {
                File(file);
            }
        }

        [Fact]
        public void DispatcherAnswersErrors()
        {
            // In order: an unknown name gives 404, a GET to getmanifestfile gives 405, an
            // anonymous POST gives 401, and a wrong password at signin gives 401.
            Assert.Equal(HttpStatusCode.NotFound, _site.Send(_site.Anonymous, "services/xyz").StatusCode);
            Assert.Equal(HttpStatusCode.MethodNotAllowed, _site.Send(_site.SignedIn, "services/getmanifestfile").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, _site.Send(_site.Anonymous, "services/getmanifestfile", "{\"file\":\"js/site.js\"}").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, _site.SignIn("wrong"));
        }

        [Fact]
        public void FileServiceGeneratesEntries()
        {
            string home = _site.Send(_site.Anonymous, "pages/home").Content.ReadAsStringAsync().Result;
            // config.js must equal the inline script that SiteBase writes after the footer. The
            // lazy match stops at the first </script> and doesn't cross lines.
            Assert.Equal(Regex.Match(home, "</footer><script >(.+?)</script>").Groups[1].Value, File("js/host/config.js"));
            Assert.Equal(SiteFile("Scripts/touch-core.js"), File("_resources/touch-core.js"));
            // The minified entries are compared with the single site script and the single site
            // stylesheet.
            Assert.Equal(SiteFile("js/site.js"), File("js/daf/add.min.js"));
            Assert.Equal(SiteFile("css/site.css"), File("css/daf/add.min.css"));
            Assert.Contains("<h1>About</h1>", File("pages/about.html"));
            string theme = File("css/daf/touch-theme.css");
            Assert.Contains("url('../fonts/MaterialIcons.woff2')", theme);
            // The icon family carries the variant from ui.theme.icons, as
            // ConfigureMaterialIconFont sets it.
            Assert.Contains("font-family: 'Material Icons Outlined';", theme);
            Assert.Equal(SiteFile("touch-settings.json"), File("touch-settings.json"));
        }

        [Fact]
        public void FileServiceRefusesOtherFiles()
        {
            // A root file, paths that climb out of css or out of the site, an unknown resource and
            // a missing page all answer 404.
            foreach (string file in new[] { "Web.config", "css/../Web.config", "../../etc/passwd", "_resources/nope.js", "pages/nope.html" })
            {
                Assert.Equal(HttpStatusCode.NotFound, FileResponse(file).StatusCode);
            }
            // An empty or absent file argument answers 400 instead.
            Assert.Equal(HttpStatusCode.BadRequest, FileResponse("").StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, _site.Send(_site.SignedIn, "services/getmanifestfile", "{}").StatusCode);
        }

        [Fact]
        public void SettingsEditReachesManifest()
        {
            string path = Path.Combine(SiteFixture.Root, "src", "touch-settings.json");
            string settings = System.IO.File.ReadAllText(path);
            // Loads the settings first, so the cache entry and its watcher exist before the
            // baseline count.
            Manifest(false);
            int watchers = _site.Watchers();
            try
            {
                System.IO.File.WriteAllText(path, settings.Replace("\"FreeTrial Demo\"", "\"Edited\""));
                // Gives the change time to reach the server before the next manifest.
                Thread.Sleep(1000);
                Assert.Equal("Edited", (string)Manifest(false)["name"]);
                // Removing the appName line makes the name fall back to FreeTrial.
                System.IO.File.WriteAllText(path, Regex.Replace(settings, ".*appName.*\n", ""));
                Thread.Sleep(1000);
                Assert.Equal("FreeTrial", (string)Manifest(false)["name"]);
                // Each edit replaces the cached settings; the replaced entry's watcher is closed.
                Assert.Equal(watchers, _site.Watchers());
            }
            finally
            {
                // Restores the original text even when an assertion fails, because other tests
                // read the same file.
                System.IO.File.WriteAllText(path, settings);
            }
        }
    }
}
