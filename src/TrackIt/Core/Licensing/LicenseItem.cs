namespace TrackIt.Core.Licensing
{
    /// <summary>
    /// One item of a licence and how many of it are granted.
    /// </summary>
    public class LicenseItem
    {
        public LicenseItem(int quantity)
        {
            Quantity = quantity;
        }

        public int Quantity { get; private set; }
    }
}
