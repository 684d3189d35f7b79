/*
 * Implements sign-in and sign-out by passing each call straight to ASP.NET forms authentication.
 */
using System.Web.Security;

namespace TrackIt.Application.Web.Base.Controllers
{
    /// <summary>
    /// Forms authentication through ASP.NET's <see cref="FormsAuthentication"/>.
    /// </summary>
    public class FormsAuthenticationService : IFormsAuthentication
    {
        public void SignIn(string userName, bool createPersistentCookie)
        {
            // A persistent cookie outlives the browser session; otherwise it is a session cookie.
            FormsAuthentication.SetAuthCookie(userName, createPersistentCookie);
        }

        public void SignOut()
        {
            FormsAuthentication.SignOut();
        }
    }
}
