using TrackIt.Core.Credential;

namespace TrackIt.Business.Library
{
    /// <summary>
    /// Hands out the library business service.
    /// </summary>
    public static class LibraryFactory
    {
        public static Library GetInstance(SecurityCredentials credentials)
        {
            return new Library(credentials);
        }
    }
}
