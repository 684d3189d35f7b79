namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// On how many assets a program or file is installed.
    /// </summary>
    public class InstallationCount
    {
        public InstallationCount(int usedCount)
        {
            UsedCount = usedCount;
        }

        public int UsedCount { get; private set; }
    }
}
