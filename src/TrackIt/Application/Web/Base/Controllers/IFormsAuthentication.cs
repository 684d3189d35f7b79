namespace TrackIt.Application.Web.Base.Controllers
{
    /// <summary>
    /// Sets and clears the forms authentication cookie.
    /// </summary>
    public interface IFormsAuthentication
    {
        void SignIn(string userName, bool createPersistentCookie);

        void SignOut();
    }
}
