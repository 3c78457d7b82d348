/*
 * Dispatches each request to the handler named by the last segment of its path, checking the
 * method and sign-in before it reads the JSON body into arguments. Whatever HandleRequest returns,
 * or whatever HandleException returns after a throw, is serialized as the JSON response.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;

namespace FreeTrial.Services
{
    /// <summary>
    /// Answers services/NAME with the handler of that name, its JSON body as the arguments.
    /// </summary>
    public class DataControllerService : IHttpHandler
    {
        /// <summary>
        /// Keys match without regard to case, so services/GetManifest finds the same handler as
        /// services/getmanifest, and every request shares these instances.
        /// </summary>
        private static Dictionary<string, ServiceRequestHandler> _handlers = new Dictionary<string, ServiceRequestHandler>(StringComparer.OrdinalIgnoreCase)
        {
            { "getmanifest", new GetManifestServiceRequestHandler() },
            { "getmanifestfile", new GetManifestFileServiceRequestHandler() }
        };

        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            ServiceRequestHandler handler;
            if (!_handlers.TryGetValue(Path.GetFileName(context.Request.Path), out handler))
            {
                throw new HttpException(404, "Service not found.");
            }
            // Array.IndexOf compares exactly, so the request method must match an allowed entry
            // letter for letter, such as POST.
            if (Array.IndexOf(handler.AllowedMethods, context.Request.HttpMethod) == -1)
            {
                throw new HttpException(405, "Method not allowed.");
            }
            // This check runs before the body is read, so an anonymous caller gets 401 whatever it
            // sends.
            if (handler.RequiresAuthentication && !context.Request.IsAuthenticated)
            {
                // Answers 401 instead of sending the caller to the sign-in URL.
                context.Response.SuppressFormsAuthenticationRedirect = true;
                throw new HttpException(401, "Authentication required.");
            }
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            // A body that isn't a JSON object makes Parse throw here, before the try, so
            // HandleException does not see it.
            JObject args = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
            object result;
            try
            {
                result = handler.HandleRequest(this, args);
            }
            catch (Exception ex)
            {
                result = handler.HandleException(args, ex);
            }
            // A null result means that the handler has written the response itself.
            if (result != null)
            {
                context.Response.ContentType = "application/json";
                context.Response.Write(JsonConvert.SerializeObject(result));
            }
        }
    }
}
