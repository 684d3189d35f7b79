using System;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    /// <summary>
    /// Error codes of the help desk web actions.
    /// </summary>
    public sealed class HelpDeskWebErrorCode : ErrorCode
    {
        private HelpDeskWebErrorCode(String code)
            : base(code)
        {
        }

        [DefaultErrorMessage("Failed to clear the pending attachments of {0}.")]
        public static readonly HelpDeskWebErrorCode ClearPendingAttachments = new HelpDeskWebErrorCode("Web.HelpDesk.ClearPendingAttachments");
    }
}
