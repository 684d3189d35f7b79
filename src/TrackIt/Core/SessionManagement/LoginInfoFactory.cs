/*
 * Both overloads end in the five-argument one, which fills a new LoginInfo and leaves
 * CloseExistingSession false. When there is no current web request, the computer falls back to
 * this machine's name.
 */
using System.Web;

namespace TrackIt.Core.SessionManagement
{
    /// <summary>
    /// Builds the sign-in information of a technician; the computer is the address of the
    /// request being answered.
    /// </summary>
    public class LoginInfoFactory
    {
        /// <summary>
        /// Each call gives a new factory, which holds no state.
        /// </summary>
        public static LoginInfoFactory GetInstance()
        {
            return new LoginInfoFactory();
        }

        public LoginInfo CreateTechnicianLoginInfo(string applicationName, string loginName, string password, AuthenticationType authenticationType)
        {
            // Passes a null domain user. Under Windows sign-in, Authenticate matches this only
            // against a technician whose stored DomainUser is also null.
            return CreateTechnicianLoginInfo(applicationName, loginName, password, null, authenticationType);
        }

        public LoginInfo CreateTechnicianLoginInfo(string applicationName, string loginName, string password, string domainUser, AuthenticationType authenticationType)
        {
            // HttpContext.Current is null outside an ASP.NET request.
            var context = HttpContext.Current;
            return new LoginInfo
            {
                ApplicationName = applicationName,
                LoginName = loginName,
                Password = password,
                DomainUser = domainUser,
                AuthenticationType = authenticationType,
                ComputerName = context != null ? context.Request.UserHostAddress : System.Environment.MachineName,
            };
        }
    }
}
