namespace TrackIt.Core.BOM.Library
{
    /// <summary>
    /// What the current technician may do with one stored library item.
    /// </summary>
    public class ResourceAllocationPermission
    {
        public ResourceAllocationPermission(int id, bool canBeModified)
        {
            Id = id;
            CanBeModified = canBeModified;
        }

        /// <summary>
        /// Gets the library item id.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Gets whether the technician may change, check in or delete the item.
        /// </summary>
        public bool CanBeModified { get; private set; }
    }
}
