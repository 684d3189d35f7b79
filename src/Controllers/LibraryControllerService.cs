/*
 * Keeps connected library items in a dictionary keyed by Guid, which it gets from a SessionHelper
 * built from the controller, and offers lookup, storage and removal. Removal closes the item's
 * database session if it is still open, then drops the entry.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Library;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Security;
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Application.Web.TrackItWeb.Models.Library;
using TrackIt.Core.Localization;

namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    public class LibraryControllerService : TrackItControllerService
    {
        private readonly SessionHelper _sessionHelper;
        /// <summary>
        /// Read from the SessionHelper on every access rather than cached in this service.
        /// </summary>
        private Dictionary<Guid, ConnectedLibraryItem> ConnectedLibraryItems { get { return _sessionHelper.ConnectedLibraryItems; } }

        public LibraryControllerService(TrackItController controller)
            : base(controller)
        {
            _sessionHelper = new SessionHelper(controller);
        }

        public ConnectedLibraryItem GetConnectedLibraryItem(Guid libraryItemGuid)
        {
            // Uses the dictionary indexer, so an unknown Guid throws KeyNotFoundException;
            // GetLibraryItem and RemoveConnectedLibraryItem behave the same way.
            return ConnectedLibraryItems[libraryItemGuid];
        }

        public ResourceAllocation GetLibraryItem(Guid libraryItemGuid)
        {
            return ConnectedLibraryItems[libraryItemGuid].Object;
        }

        public void StoreConnectedLibraryItem(Guid libraryItemGuid, ConnectedLibraryItem connectedLibraryItem)
        {
            // Assigning through the indexer adds a new entry or replaces any item already stored
            // under the same Guid.
            ConnectedLibraryItems[libraryItemGuid] = connectedLibraryItem;
        }

        public void RemoveConnectedLibraryItem(Guid libraryItemGuid)
        {
            // The entry's session is closed before the entry is removed, because once the entry is
            // gone nothing here can reach that session to close it.
            var databaseSession = ConnectedLibraryItems[libraryItemGuid].DBSession;

            if (databaseSession.IsOpen)
            {
                databaseSession.Close();
            }

            ConnectedLibraryItems.Remove(libraryItemGuid);
        }
    }
}
