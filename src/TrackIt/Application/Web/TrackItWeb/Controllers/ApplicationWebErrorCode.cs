namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
	using TrackIt.Framework.ErrorHandling;

	/// <summary>
	/// Error codes of the application controller: the main page's announcements, the about box,
	/// the support site and e-mail.
	/// </summary>
	public sealed class ApplicationWebErrorCode : ErrorCode
	{
		private ApplicationWebErrorCode(string code)
			: base(code)
		{
		}

		[DefaultErrorMessage("Failed to get the announcements.")]
		public static readonly ApplicationWebErrorCode GetAnnouncements = new ApplicationWebErrorCode("Web.Application.001");

		[DefaultErrorMessage("Failed to get the information of the about box.")]
		public static readonly ApplicationWebErrorCode GetAboutBoxInfo = new ApplicationWebErrorCode("Web.Application.002");

		[DefaultErrorMessage("Failed to get the address of the support web site.")]
		public static readonly ApplicationWebErrorCode GetSupportWebSiteURL = new ApplicationWebErrorCode("Web.Application.003");

		[DefaultErrorMessage("Failed to send the e-mail message.")]
		public static readonly ApplicationWebErrorCode SendEmail = new ApplicationWebErrorCode("Web.Application.004");

		/// <summary>
		/// {0} - the Guid of the message
		/// </summary>
		[DefaultErrorMessage("Failed to clear the attachments of e-mail message {0}.")]
		public static readonly ApplicationWebErrorCode ClearEmailAttachments = new ApplicationWebErrorCode("Web.Application.005");
	}
}
