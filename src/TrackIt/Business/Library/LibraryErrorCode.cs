using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Business.Library
{
    /// <summary>
    /// Error codes of the library business rules. Messages take the library item id.
    /// </summary>
    public sealed class LibraryErrorCode : ErrorCode
    {
        [DefaultErrorMessage("Library Item {0} is not available, so it cannot be checked out.")]
        public static readonly LibraryErrorCode ItemNotAvailable = new LibraryErrorCode("Library.001");

        [DefaultErrorMessage("Library Item {0} is not checked out, so it cannot be checked in.")]
        public static readonly LibraryErrorCode ItemNotCheckedOut = new LibraryErrorCode("Library.002");

        private LibraryErrorCode(string code) : base(code) { }
    }
}
