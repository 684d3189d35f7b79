using TrackIt.Application.Web.TrackItWeb.Models.Common;
using TrackIt.Business.Library;
using TrackIt.Core.BOM.Library;
using TrackIt.Core.DataAccess;

namespace TrackIt.Application.Web.TrackItWeb.Models.Library
{
    /// <summary>
    /// This object represents a library item loaded in the view.
    /// </summary>
    public class ConnectedLibraryItem : ConnectedObject<ResourceAllocation>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectedLibraryItem"/> class.
        /// </summary>
        /// <param name="dbSession">The active database session.</param>
        /// <param name="libraryItem">The connected library item.</param>
        public ConnectedLibraryItem(DBSession dbSession, ResourceAllocation libraryItem)
            : base(dbSession, libraryItem)
        { }
    }
}
