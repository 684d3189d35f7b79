namespace TrackIt.Core.BOM.Purchasing
{
    /// <summary>
    /// How software licences are made when a line item is received.
    /// </summary>
    public enum LicenseCreationMethod
    {
        /// <summary>One licence for each item received.</summary>
        OneLicensePerItem,

        /// <summary>One licence covering all items of the line.</summary>
        OneLicenseForAllItems,
    }
}
