// Stand-in for the sign-in service: Forms authentication against the users in Web.config.
using System.Web;
using System.Web.Security;

namespace FreeTrial.Handlers
{
    /// <summary>
    /// POST signin with the form fields user and password sets the auth cookie; a wrong pair
    /// answers 401.
    /// </summary>
    public class SignInHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            string user = context.Request.Form["user"];
            if (!FormsAuthentication.Authenticate(user, context.Request.Form["password"]))
            {
                context.Response.SuppressFormsAuthenticationRedirect = true;
                throw new HttpException(401, "Wrong user or password.");
            }
            FormsAuthentication.SetAuthCookie(user, false);
        }
    }
}
