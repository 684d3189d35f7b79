/*
 * Defines the fixed set of library error codes, Web.Library.001 through Web.Library.014, each a
 * static instance paired with a default message. Three messages, for preview comments, opening and
 * unlocking, have a {0} placeholder for an argument; the other eleven have none.
 */
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    public sealed class LibraryWebErrorCode : ErrorCode
    {
        [DefaultErrorMessage("Error retrieving preview comments for Library Item {0}.")]
        public static readonly LibraryWebErrorCode GetLibraryItemPreviewComments = new LibraryWebErrorCode("Web.Library.001");

        [DefaultErrorMessage("Failed to open Library Item {0}.")]
        public static readonly LibraryWebErrorCode OpenLibraryItem = new LibraryWebErrorCode("Web.Library.002");

        [DefaultErrorMessage("Error creating new Library Item.")]
        public static readonly LibraryWebErrorCode NewLibraryItem = new LibraryWebErrorCode("Web.Library.003");

        [DefaultErrorMessage("Error deleting Library Item(s).")]
        public static readonly LibraryWebErrorCode DeleteLibraryItems = new LibraryWebErrorCode("Web.Library.004");

        [DefaultErrorMessage("Failed to unlock Library Item {0}.")]
        public static readonly LibraryWebErrorCode UnlockLibraryItem = new LibraryWebErrorCode("Web.Library.005");

        [DefaultErrorMessage("Error saving Library Item.")]
        public static readonly LibraryWebErrorCode SaveLibraryItem = new LibraryWebErrorCode("Web.Library.006");

        [DefaultErrorMessage("Error changing the Department.")]
        public static readonly LibraryWebErrorCode DepartmentChanged = new LibraryWebErrorCode("Web.Library.007");

        [DefaultErrorMessage("Error changing the Department Number.")]
        public static readonly LibraryWebErrorCode DepartmentNumberChanged = new LibraryWebErrorCode("Web.Library.008");

        [DefaultErrorMessage("Failed to check out a Library Item.")]
        public static readonly LibraryWebErrorCode CheckOutLibraryItem = new LibraryWebErrorCode("Web.Library.009");

        [DefaultErrorMessage("Failed to check in Library Item.")]
        public static readonly LibraryWebErrorCode CheckInLibraryItem = new LibraryWebErrorCode("Web.Library.010");

        [DefaultErrorMessage("Error changing the User.")]
        public static readonly LibraryWebErrorCode UserChanged = new LibraryWebErrorCode("Web.Library.011");

        /// <summary>
        /// Checking in one item and checking in several are separate codes, 010 and 012, each with
        /// its own message.
        /// </summary>
        [DefaultErrorMessage("Failed to check in Library Item(s).")]
        public static readonly LibraryWebErrorCode CheckInLibraryItems = new LibraryWebErrorCode("Web.Library.012");

        [DefaultErrorMessage("Failed to print a library report.")]
        public static readonly LibraryWebErrorCode PrintLibraryItemReport = new LibraryWebErrorCode("Web.Library.013");

        /// <summary>
        /// Code strings must stay distinct; this is the highest number in use, 014.
        /// </summary>
        [DefaultErrorMessage("Error changing the Check Out Date.")]
        public static readonly LibraryWebErrorCode CheckOutDateChanged = new LibraryWebErrorCode("Web.Library.014");

        /// <summary>
        /// Private, so no code outside this class can create further codes and callers use only the
        /// static fields.
        /// </summary>
        private LibraryWebErrorCode(string code) : base(code) { }
    }
}
