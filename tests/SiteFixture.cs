/*
 * Runs the site as a child process for the tests and gives them two HTTP clients, one that signs
 * in once at start and one that never does. Send posts when given a body and gets otherwise.
 * Watchers looks through /proc for the child processes of the site.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;

namespace FreeTrial.Tests
{
    /// <summary>
    /// Starts the site with the start script on its own port, and a client signed in through the
    /// sign-in stand-in beside an anonymous one; stops the site at the end.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        public const string Url = "http://127.0.0.1:8091/";
        /// <summary>
        /// Four levels up from the test output folder, where the start script lives.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        public readonly HttpClient Anonymous = new HttpClient();
        /// <summary>
        /// Its own cookie container keeps the auth cookie that signin sets, so later requests
        /// through this client are authenticated.
        /// </summary>
        public readonly HttpClient SignedIn = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        private readonly Process _site;

        public SiteFixture()
        {
            var start = new ProcessStartInfo("bash", "start") { WorkingDirectory = Root, UseShellExecute = false };
            start.EnvironmentVariables["PORT"] = "8091";
            _site = Process.Start(start);
            // Send reports a failed connection as 503, so polling goes on until the server answers
            // 200. The check runs before each sleep, which gives 121 tries about a second apart.
            for (int i = 0; Send(Anonymous, "pages/home").StatusCode != HttpStatusCode.OK; i++)
            {
                Thread.Sleep(1000);
                if (i == 120)
                {
                    Dispose();
                    throw new Exception("The site did not start.");
                }
            }
            SignIn("demo");
        }

        public HttpStatusCode SignIn(string password)
        {
            return Send(SignedIn, "signin", "user=demo&password=" + password).StatusCode;
        }

        public HttpResponseMessage Send(HttpClient client, string path, string body = null)
        {
            var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, Url + path);
            if (body != null)
            {
                // signin reads form fields, while the services read JSON.
                request.Content = new StringContent(body, System.Text.Encoding.UTF8, path == "signin" ? "application/x-www-form-urlencoded" : "application/json");
            }
            try
            {
                return client.SendAsync(request).Result;
            }
            catch (AggregateException)
            {
                return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
            }
        }

        /// <summary>
        /// The inotify instances that the site's server processes hold open.
        /// </summary>
        public int Watchers()
        {
            int count = 0;
            foreach (string process in Directory.GetDirectories("/proc").Where(dir => char.IsDigit(Path.GetFileName(dir)[0])))
            {
                try
                {
                    string stat = File.ReadAllText(process + "/stat");
                    // A stat line reads "pid (name) state ppid ...", so after the last ')' and its
                    // space, field 1 is the parent id: "42 (x) S 7 ..." gives 7. Only direct
                    // children of the start process are counted.
                    if (stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1] == _site.Id.ToString())
                    {
                        count += Directory.GetFiles(process + "/fdinfo").Count(fd => File.ReadAllText(fd).Contains("inotify"));
                    }
                }
                catch (IOException)
                {
                }
            }
            return count;
        }

        public void Dispose()
        {
            // Sends SIGTERM through kill, then waits up to ten seconds for the process to exit.
            Process.Start("kill", "-TERM " + _site.Id).WaitForExit();
            _site.WaitForExit(10000);
        }
    }
}
