using Newtonsoft.Json.Linq;
using System;

namespace FreeTrial.Services
{
    /// <summary>
    /// A service that DataControllerService runs by the name in the request URL.
    /// </summary>
    public abstract class ServiceRequestHandler
    {
        public abstract object HandleRequest(DataControllerService service, JObject args);

        public abstract object HandleException(JObject args, Exception ex);

        public virtual bool RequiresAuthentication
        {
            get { return false; }
        }

        public virtual string[] AllowedMethods
        {
            get { return new string[] { "POST" }; }
        }
    }
}
