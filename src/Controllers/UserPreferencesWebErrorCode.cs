namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
	using TrackIt.Framework.ErrorHandling;
	using TrackIt.Framework.ErrorHandling.Resources;
	using TrackIt.Core.BOM;

	/// <summary>
	/// Error codes for User Preferences Web project
	/// </summary>
	public sealed class UserPreferencesWebErrorCode : ErrorCode
	{
		/// <summary>
		/// Private constructor, so the four fields below are the only instances, with codes
		/// "Web.UserPreferences.001" to "004". In the first two messages, {0} is the window and {1}
		/// is the view name, so both values must be supplied in that order.
		/// </summary>
		private UserPreferencesWebErrorCode(string code)
			: base(code)
		{
		}

		/// <summary>
		/// The error encountered when setting active grid view name.
		/// {0} - window, {1} - Grid View name
		/// </summary>
		[DefaultErrorMessage("Failed to save active grid view name ({0}, {1}).")]
		public static readonly UserPreferencesWebErrorCode SetActiveGridView = new UserPreferencesWebErrorCode("Web.UserPreferences.001");

		/// <summary>
		/// The error encountered when setting active hardware tree view name.
		/// {0} - window, {1} - Hardware Tree View name
		/// </summary>
		[DefaultErrorMessage("Failed to save active hardware tree view name ({0}, {1}).")]
		public static readonly UserPreferencesWebErrorCode SetActiveHardwareTreeView = new UserPreferencesWebErrorCode("Web.UserPreferences.002");

        /// <summary>
		/// The error encountered when setting the asset graphic Fit to window state.
		/// </summary>
		[DefaultErrorMessage("Failed to save the asset graphic fit image to window state.")]
		public static readonly UserPreferencesWebErrorCode SetStretchImage = new UserPreferencesWebErrorCode("Web.UserPreferences.003");

        /// <summary>
		/// The error encountered when setting the default module.
		/// </summary>
		[DefaultErrorMessage("Failed to save the default module.")]
		public static readonly UserPreferencesWebErrorCode SetDefaultModule = new UserPreferencesWebErrorCode("Web.UserPreferences.004");
	}
}
