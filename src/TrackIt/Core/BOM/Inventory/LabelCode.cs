namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// Ids of the inventory labels that the code names.
    /// </summary>
    public static class LabelCode
    {
        /// <summary>The message shown when an asset cannot be copied.</summary>
        public const int MsgAssetCannotBeCopied = 121;
    }
}
