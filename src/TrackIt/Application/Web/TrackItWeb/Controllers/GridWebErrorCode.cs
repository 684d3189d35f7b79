namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
	using TrackIt.Framework.ErrorHandling;

	/// <summary>
	/// Error codes of the grid controller.
	/// </summary>
	public sealed class GridWebErrorCode : ErrorCode
	{
		private GridWebErrorCode(string code)
			: base(code)
		{
		}

		/// <summary>
		/// {0} - the grid view
		/// </summary>
		[DefaultErrorMessage("Failed to save the state of grid view {0}.")]
		public static readonly GridWebErrorCode SetState = new GridWebErrorCode("Web.Grid.001");

		/// <summary>
		/// {0} - the grid view
		/// </summary>
		[DefaultErrorMessage("Failed to clear the state of grid view {0}.")]
		public static readonly GridWebErrorCode ClearState = new GridWebErrorCode("Web.Grid.002");
	}
}
