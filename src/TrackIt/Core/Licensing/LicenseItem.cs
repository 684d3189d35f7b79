namespace TrackIt.Core.Licensing
{
    /// <summary>
    /// One item of a licence and how many of it are granted.
    /// </summary>
    public class LicenseItem
    {
        public LicenseItem(LicenseItemName name, int quantity)
        {
            Name = name;
            Quantity = quantity;
        }

        public LicenseItemName Name { get; private set; }

        public int Quantity { get; private set; }
    }
}
