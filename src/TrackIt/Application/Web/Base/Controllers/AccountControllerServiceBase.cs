using System.DirectoryServices.AccountManagement;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.Framework.Mvc;

namespace TrackIt.Application.Web.Base.Controllers
{
    /// <summary>
    /// What the sign-in controller does beside the controller itself: the forms cookie, the
    /// client's label script, and the Windows pass-through checks.
    /// </summary>
    public class AccountControllerServiceBase : TrackItControllerService
    {
        public AccountControllerServiceBase(TrackItController controller)
            : base(controller)
        {
            FormsAuth = new FormsAuthenticationService();
        }

        public IFormsAuthentication FormsAuth { get; private set; }

        /// <summary>
        /// Writes the client's label script for the culture and puts its version in
        /// ViewBag.MetadataVersion.
        /// </summary>
        public void PrepareUIMetadata(string metadataName, string fieldIdsFileName)
        {
            Controller.ViewBag.MetadataVersion = MetadataManager.GenerateJavaScript(
                Controller.Localizer.Culture.Name,
                Controller.Server.MapPath(UrlHelperExtensions.GetContentFolderVirtualPath() + "scripts/UIMetadata/"),
                metadataName,
                fieldIdsFileName);
        }

        /// <summary>
        /// Asks the domain whether the Windows account and password are valid.
        /// </summary>
        public bool AreWindowsPassThroughCredentialsValid(string domainName, string login, string password)
        {
            using (var context = new PrincipalContext(ContextType.Domain, domainName))
            {
                return context.ValidateCredentials(login, password);
            }
        }

        /// <summary>
        /// Gets the security id of the Windows account from the domain.
        /// </summary>
        public bool TryGetSidFromPassThroughWindowsAuthCredentials(string domainName, string login, string password, out string sid)
        {
            using (var context = new PrincipalContext(ContextType.Domain, domainName, login, password))
            {
                var user = UserPrincipal.FindByIdentity(context, login);
                sid = user == null ? null : user.Sid.Value;
                return sid != null;
            }
        }
    }
}
