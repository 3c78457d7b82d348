using System.Web;

namespace FreeTrial
{
    /// <summary>
    /// This application's services: its version, its host and its home page.
    /// </summary>
    public class ApplicationServices : FreeTrial.Services.ApplicationServicesBase
    {
        public static string HomePageUrl = "~/pages/home";

        public static string Version
        {
            get { return typeof(ApplicationServices).Assembly.GetName().Version.ToString(); }
        }

        public static string HostVersion
        {
            get { return typeof(HttpRuntime).Assembly.GetName().Version.ToString(); }
        }
    }
}
