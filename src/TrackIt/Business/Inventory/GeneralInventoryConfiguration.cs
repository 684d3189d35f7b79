namespace TrackIt.Business.Inventory
{
    /// <summary>
    /// General inventory settings: whether purchase order numbers of another system may be
    /// typed in for items.
    /// </summary>
    public class GeneralInventoryConfiguration
    {
        public GeneralInventoryConfiguration(bool allowExternalPONumbers)
        {
            AllowExternalPONumbers = allowExternalPONumbers;
        }

        public bool AllowExternalPONumbers { get; private set; }
    }
}
