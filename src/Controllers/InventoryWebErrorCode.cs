namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
	using TrackIt.Framework.ErrorHandling;
	using TrackIt.Framework.ErrorHandling.Resources;
	using TrackIt.Core.BOM;

	/// <summary>
	/// Error codes for Inventory Web project
	/// </summary>
	public sealed class InventoryWebErrorCode : ErrorCode
	{
		/// <summary>
		/// Private constructor, so the public static fields below are the only instances. Each code
		/// string such as "Web.Inventory.001" should stay unique within this class. The
		/// DefaultErrorMessage text on each field supplies the default message for that code. Where
		/// a message contains {0}, the value named in the field's summary fills it.
		/// </summary>
		private InventoryWebErrorCode(string code)
			: base(code)
		{
		}

		/// <summary>
		/// The error encountered when creating a new Asset.
		/// </summary>
		[DefaultErrorMessage("Error creating new Asset")]
		public static readonly InventoryWebErrorCode NewAsset = new InventoryWebErrorCode("Web.Inventory.001");

		/// <summary>
		/// The error encountered when opening an Asset.
		/// </summary>
		[DefaultErrorMessage("Error opening Asset")]
		public static readonly InventoryWebErrorCode OpenAsset = new InventoryWebErrorCode("Web.Inventory.002");

		/// <summary>
		/// The error encountered when saving an Asset.
		/// </summary>
		[DefaultErrorMessage("Error saving Asset")]
		public static readonly InventoryWebErrorCode SaveAsset = new InventoryWebErrorCode("Web.Inventory.003");

		/// <summary>
		/// The error encountered when deleting an Asset.
		/// </summary>
		[DefaultErrorMessage("Error deleting Asset(s)")]
		public static readonly InventoryWebErrorCode DeleteAsset = new InventoryWebErrorCode("Web.Inventory.004");

		/// <summary>
		/// The error encountered when copying an Asset.
		/// </summary>
		[DefaultErrorMessage("Error copying the Asset.")]
		public static readonly InventoryWebErrorCode CopyAsset = new InventoryWebErrorCode("Web.Inventory.005");

		/// <summary>
		/// The error encountered when retrieving preview note for an Asset {0}.
		/// {0} - Asset label
		/// </summary>
		[DefaultErrorMessage("Error retrieving preview note for Asset {0}.")]
		public static readonly InventoryWebErrorCode GetAssetPreviewNote = new InventoryWebErrorCode("Web.Inventory.006");

		/// <summary>
		/// The error encountered when printing an Asset.
		/// </summary>
		[DefaultErrorMessage("Failed to print Asset.")]
		public static readonly InventoryWebErrorCode PrintAsset = new InventoryWebErrorCode("Web.Inventory.007");

		/// <summary>
		/// The error encountered when unlocking an Asset.
		/// {0} - Asset Label
		/// </summary>
		[DefaultErrorMessage("Failed to unlock Asset {0}.")]
		public static readonly InventoryWebErrorCode UnlockAsset = new InventoryWebErrorCode("Web.Inventory.008");

		/// <summary>
		/// The error encountered when clearing pending attachments.
		/// {0} - Asset Label
		/// </summary>
		[DefaultErrorMessage("Failed to clear pending attachments for Asset {0}.")]
		public static readonly InventoryWebErrorCode ClearPendingAttachments = new InventoryWebErrorCode("Web.Inventory.009");

		/// <summary>
		/// The error encountered when retrieving Audit Trail for an Asset.
		/// {0} - Asset label
		/// </summary>
		[DefaultErrorMessage("Error retrieving Audit Trail for Asset {0}.")]
		public static readonly InventoryWebErrorCode GetAssetAuditTrail = new InventoryWebErrorCode("Web.Inventory.010");

        /// <summary>
		/// The error encountered when updating Department to {0}.
        /// {0} - TrackIt Department
        /// </summary>
		[DefaultErrorMessage("Error updating Department to {0}.")]
		public static readonly InventoryWebErrorCode UpdateAssetDepartment = new InventoryWebErrorCode("Web.Inventory.011");

        /// <summary>
		/// The error encountered when updating Department Number to {0}.
        /// {0} - TrackIt DepartmentNumber
        /// </summary>
		[DefaultErrorMessage("Error updating Department Number to {0}.")]
		public static readonly InventoryWebErrorCode UpdateAssetDepartmentNumber = new InventoryWebErrorCode("Web.Inventory.012");

        /// <summary>
		/// The error encountered when updating User to {0}.
        /// {0} - TrackIt User
        /// </summary>
		[DefaultErrorMessage("Error updating User to {0}.")]
		public static readonly InventoryWebErrorCode UpdateAssetUser = new InventoryWebErrorCode("Web.Inventory.013");

		/// <summary>
		/// The error encountered when deleting a Tracked Item.
		/// </summary>
		[DefaultErrorMessage("Error deleting Tracked Item.")]
		public static readonly InventoryWebErrorCode DeleteTrackedItem = new InventoryWebErrorCode("Web.Inventory.014");

		/// <summary>
		/// The error encountered when creating a new Tracked Item.
		/// </summary>
		[DefaultErrorMessage("Error creating new Tracked Item.")]
		public static readonly InventoryWebErrorCode NewTrackedItem = new InventoryWebErrorCode("Web.Inventory.015");

		/// <summary>
		/// The error encountered when saving a Tracked Item.
		/// </summary>
		[DefaultErrorMessage("Error saving Tracked Item.")]
		public static readonly InventoryWebErrorCode SaveTrackedItem = new InventoryWebErrorCode("Web.Inventory.016");

		/// <summary>
		/// The error encountered when opening a Tracked Item.
		/// {0} - Tracked Item label
		/// </summary>
		[DefaultErrorMessage("Error opening Tracked Item {0}.")]
		public static readonly InventoryWebErrorCode OpenTrackedItem = new InventoryWebErrorCode("Web.Inventory.017");

		/// <summary>
		/// The error encountered when retrieving the asset types.
		/// </summary>
		[DefaultErrorMessage("Error retrieving Asset Types.")]
		public static readonly InventoryWebErrorCode GetAssetTypeTree = new InventoryWebErrorCode("Web.Inventory.018");

		/// <summary>
		/// The error encountered when promoting an item to an asset.
		/// </summary>
		[DefaultErrorMessage("Error promoting Tracked Item to Asset.")]
		public static readonly InventoryWebErrorCode PromoteItemToAsset = new InventoryWebErrorCode("Web.Inventory.019");

		/// <summary>
		/// The error encountered when transferring tracked tiems to unassigned equipment.
		/// </summary>
		[DefaultErrorMessage("Error transferring Tracked Items to Unassigned Equipment.")]
		public static readonly InventoryWebErrorCode TransferToUnassigned = new InventoryWebErrorCode("Web.Inventory.020");

		/// <summary>
		/// The error encountered when transferring tracked tiems to another asset.
		/// </summary>
		[DefaultErrorMessage("Error transferring Tracked Items to another Asset.")]
		public static readonly InventoryWebErrorCode TransferToAnotherAsset = new InventoryWebErrorCode("Web.Inventory.021");

		/// <summary>
		/// The error encountered when retrieving captured file names.
		/// </summary>
		[DefaultErrorMessage("Error retrieving captured file names.")]
		public static readonly InventoryWebErrorCode GetCapturedFileNames = new InventoryWebErrorCode("Web.Inventory.022");

		/// <summary>
		/// The error encountered when retrieving asset audit dates.
		/// </summary>
		[DefaultErrorMessage("Error retrieving Asset audit dates.")]
		public static readonly InventoryWebErrorCode GetAuditDates = new InventoryWebErrorCode("Web.Inventory.023");

		/// <summary>
		/// The error encountered when performing audit on selected workstations.
		/// </summary>
		[DefaultErrorMessage("Error auditing selected workstations.")]
		public static readonly InventoryWebErrorCode AuditWorkstations = new InventoryWebErrorCode("Web.Inventory.024");

		/// <summary>
		/// The error encountered when performing merge on audited files.
		/// </summary>
		[DefaultErrorMessage("Error merging audit data.")]
		public static readonly InventoryWebErrorCode MergeAuditData = new InventoryWebErrorCode("Web.Inventory.025");

		/// <summary>
		/// The error encountered when retrieving progress of a merge request.
		/// {0} - Merge Request ID
		/// </summary>
		[DefaultErrorMessage("Error retrieving progress of merge request {0}.")]
		public static readonly InventoryWebErrorCode GetMergeRequestProgress = new InventoryWebErrorCode("Web.Inventory.026");

		/// <summary>
		/// The error encountered when cancelling a merge request.
		/// {0} - Merge Request ID
		/// </summary>
		[DefaultErrorMessage("Error cancelling merge request {0}.")]
		public static readonly InventoryWebErrorCode CancelMergeRequest = new InventoryWebErrorCode("Web.Inventory.027");

		/// <summary>
		/// The error encountered when retrieving hardware tree views.
		/// </summary>
		[DefaultErrorMessage("Error retrieving hardware tree views.")]
		public static readonly InventoryWebErrorCode GetHardwareTreeViews = new InventoryWebErrorCode("Web.Inventory.028");

		/// <summary>
		/// The error encountered when retrieving hardware tree.
		/// </summary>
		[DefaultErrorMessage("Error retrieving hardware tree.")]
		public static readonly InventoryWebErrorCode GetHardwareTree = new InventoryWebErrorCode("Web.Inventory.029");

		/// <summary>
		/// The error encountered when promoting hardware node to an item.
		/// </summary>
		[DefaultErrorMessage("Error creating Tracked Item from Hardware.")]
		public static readonly InventoryWebErrorCode CreateTrackedItemFromHardware = new InventoryWebErrorCode("Web.Inventory.030");

		/// <summary>
		/// The error encountered when promoting hardware node to an asset.
		/// </summary>
		[DefaultErrorMessage("Error promoting Hardware to Asset.")]
		public static readonly InventoryWebErrorCode PromoteHardwareToAsset = new InventoryWebErrorCode("Web.Inventory.031");

		/// <summary>
		/// The error encountered when resuming hardware updates
		/// </summary>
		[DefaultErrorMessage("Error resuming Hardware updates.")]
		public static readonly InventoryWebErrorCode ResumeHardwareUpdates = new InventoryWebErrorCode("Web.Inventory.032");

		/// <summary>
		/// The error encountered when editing hardware attribute.
		/// </summary>
		[DefaultErrorMessage("Error editing hardware attribute.")]
		public static readonly InventoryWebErrorCode EditHardwareAttribute = new InventoryWebErrorCode("Web.Inventory.033");

		/// <summary>
		/// The error encountered when getting hardware attribute value.
		/// </summary>
		[DefaultErrorMessage("Error getting hardware attribute value.")]
		public static readonly InventoryWebErrorCode GetHardwareAttributeEditValue = new InventoryWebErrorCode("Web.Inventory.034");

        /// <summary>
		/// The error encountered when changing file state.
		/// </summary>
		[DefaultErrorMessage("Error changing file state.")]
		public static readonly InventoryWebErrorCode ChangeFileState = new InventoryWebErrorCode("Web.Inventory.035");

		/// <summary>
		/// The error encountered when changing program state.
		/// </summary>
		[DefaultErrorMessage("Error changing program state.")]
		public static readonly InventoryWebErrorCode ChangeProgramState = new InventoryWebErrorCode("Web.Inventory.036");

        /// <summary>
		/// The error encountered when associating program with a software title.
		/// </summary>
		[DefaultErrorMessage("Error associating Program with Software Title.")]
		public static readonly InventoryWebErrorCode AssociateProgramWithTitle = new InventoryWebErrorCode("Web.Inventory.037");

		/// <summary>
		/// The error encountered when associating file with a software title.
		/// </summary>
		[DefaultErrorMessage("Error associating File with Software Title.")]
		public static readonly InventoryWebErrorCode AssociateFileWithTitle = new InventoryWebErrorCode("Web.Inventory.038");

		/// <summary>
		/// The error encountered when building asset user email message.
		/// </summary>
		[DefaultErrorMessage("Error building asset user email message.")]
		public static readonly InventoryWebErrorCode BuildAssetUserEmailMessage = new InventoryWebErrorCode("Web.Inventory.039");

		/// <summary>
		/// The error encountered when getting installed program.
		/// </summary>
		[DefaultErrorMessage("Error getting installed program.")]
		public static readonly InventoryWebErrorCode GetInstalledProgram = new InventoryWebErrorCode("Web.Inventory.040");

		/// <summary>
		/// The error encountered when getting installed file.
		/// </summary>
		[DefaultErrorMessage("Error getting installed file.")]
		public static readonly InventoryWebErrorCode GetInstalledFile = new InventoryWebErrorCode("Web.Inventory.041");

		/// <summary>
        /// The error encountered when saving installed file.
		/// </summary>
		[DefaultErrorMessage("Error saving installed file.")]
		public static readonly InventoryWebErrorCode SaveInstalledFile = new InventoryWebErrorCode("Web.Inventory.042");

		/// <summary>
		/// The error encountered when getting selected assets tracked items count.
		/// </summary>
		[DefaultErrorMessage("Error getting the tracked item count for the selected assets.")]
		public static readonly InventoryWebErrorCode GetTrackedItemsCount = new InventoryWebErrorCode("Web.Inventory.043");

        /// <summary>
        /// The error encountered when restoring a Tracked Item.
        /// </summary>
        [DefaultErrorMessage("Error restoring Tracked Item(s).")]
        public static readonly InventoryWebErrorCode RestoreTrackedItem = new InventoryWebErrorCode("Web.Inventory.044");

        /// <summary>
        /// The error encountered when deleting the asset graphic.
        /// </summary>
        [DefaultErrorMessage("Error deleting the asset graphic.")]
        public static readonly InventoryWebErrorCode DeleteAssetGraphic = new InventoryWebErrorCode("Web.Inventory.045");

		/// <summary>
		/// The error encountered when generating preview for an asset {0}.
        /// {0} - Asset
		/// </summary>
		[DefaultErrorMessage("Failed to generate preview for Asset {0}.")]
		public static readonly InventoryWebErrorCode GetAssetPreview = new InventoryWebErrorCode("Web.Inventory.046");

        /// <summary>
		/// The error encountered when retrieving the captured file content.
		/// </summary>
		[DefaultErrorMessage("Failed to retrieve the content of the captured file.")]
		public static readonly InventoryWebErrorCode GetCapturedFileContent = new InventoryWebErrorCode("Web.Inventory.047");

        /// <summary>
        /// The error encountered when retrieving extended information for an Audit Queue.
        /// {0} - Audit Queue ID
        /// </summary>
        [DefaultErrorMessage("Failed to retrieve extended information for Audit Queue ID {0}.")]
        public static readonly InventoryWebErrorCode GetAuditQueueExtendedInformation = new InventoryWebErrorCode("Web.Inventory.048");

        /// <summary>
        /// The error encountered when retrieving the content of the log file for a merge request.
        /// {0} - Merge Request ID
        /// </summary>
        [DefaultErrorMessage("Failed to retrieve the content of the log file for Merge Request {0}.")]
        public static readonly InventoryWebErrorCode GetMergeLogFileContent = new InventoryWebErrorCode("Web.Inventory.049");

        /// <summary>
        /// The error encountered when retiring an Asset.
        /// </summary>
        [DefaultErrorMessage("Error retiring Asset(s).")]
        public static readonly InventoryWebErrorCode RetireAsset = new InventoryWebErrorCode("Web.Inventory.050");

        /// <summary>
        /// The error encountered when getting asset properties.
        /// </summary>
        [DefaultErrorMessage("Error getting Asset properties.")]
        public static readonly InventoryWebErrorCode GetAssetProperties = new InventoryWebErrorCode("Web.Inventory.051");

        /// <summary>
        /// The error encountered when getting installed program properties.
        /// </summary>
        [DefaultErrorMessage("Error getting Installed Program properties.")]
        public static readonly InventoryWebErrorCode GetInstalledProgramProperties = new InventoryWebErrorCode("Web.Inventory.052");

        /// <summary>
        /// The error encountered when getting installed file properties.
        /// </summary>
        [DefaultErrorMessage("Error getting Installed File properties.")]
        public static readonly InventoryWebErrorCode GetInstalledFileProperties = new InventoryWebErrorCode("Web.Inventory.053");

        /// <summary>
        /// The error encountered when getting software title properties.
        /// </summary>
        [DefaultErrorMessage("Error getting Software Title properties.")]
        public static readonly InventoryWebErrorCode GetSoftwareTitleProperties = new InventoryWebErrorCode("Web.Inventory.054");

        /// <summary>
        /// The error encountered when getting the tracked item properties.
        /// </summary>
        [DefaultErrorMessage("Error getting Tracked Item properties.")]
        public static readonly InventoryWebErrorCode GetTrackedItemProperties = new InventoryWebErrorCode("Web.Inventory.055");

        /// <summary>
        /// The error encountered when purging audit history.
        /// </summary>
        [DefaultErrorMessage("Error purging audit history.")]
        public static readonly InventoryWebErrorCode PurgeAuditHistory = new InventoryWebErrorCode("Web.Inventory.056");
        
        /// <summary>
		/// The error encountered when updating Location to {0}.
        /// {0} - TrackIt Location
        /// </summary>
		[DefaultErrorMessage("Error updating Location to {0}.")]
		public static readonly InventoryWebErrorCode UpdateAssetLocation = new InventoryWebErrorCode("Web.Inventory.057");
    }
}
