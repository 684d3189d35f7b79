/*
 * Tracks assets opened in this session in a Guid-keyed dictionary held by SessionHelper, each
 * paired with its DBSession. Callers store an asset, read it or its tracked items by Guid, and
 * later remove it, which closes its session if it is still open. Item lists come back as ItemDTO
 * lists. One listing instead loads the asset by numeric id through its own short-lived session.
 */
namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
    using System.Linq;
	using System.Web.Mvc;

	using TrackIt.Application.Web.Base.Controllers;
	using TrackIt.Application.Web.Framework.Mvc;
	using TrackIt.Application.Web.TrackItWeb.Models.Inventory;
	using TrackIt.Business.Inventory;
    using TrackIt.Business.Cache;
	using TrackIt.Core.BOM.Inventory;
	using TrackIt.Core.DataAccess;

	public class InventoryControllerService : TrackItControllerService
	{
		private SessionHelper _sessionHelper;

		private Dictionary<Guid, ConnectedAsset> ConnectedAssets
		{
			get
			{
				return _sessionHelper.ConnectedAssets;
			}
		}

		public InventoryControllerService(TrackItController controller)
			: base(controller)
		{
			_sessionHelper = new SessionHelper(controller);
		}

		public ConnectedAsset GetConnectedAsset(Guid assetGuid)
		{
			// The dictionary indexer throws KeyNotFoundException if no asset was stored under this
			// Guid.
			return ConnectedAssets[assetGuid];
		}

		public Asset GetAsset(Guid assetGuid)
		{
			return ConnectedAssets[assetGuid].Object;
		}

		public void StoreConnectedAsset(Guid assetGuid, ConnectedAsset connectedAsset)
		{
			// An existing entry under the same Guid is replaced, and its DBSession is not closed
			// here.
			ConnectedAssets[assetGuid] = connectedAsset;
		}

		public void RemoveConnectedAsset(Guid assetGuid)
		{
			// The asset's session is closed before its entry is dropped, since nothing would
			// reference it afterwards.
			DBSession dbSession = ConnectedAssets[assetGuid].DBSession;
			if (dbSession.IsOpen)
			{
				dbSession.Close();
			}

			ConnectedAssets.Remove(assetGuid);
		}

		public IList GetViewableTrackedItemsByAssetId(params object[] args)
		{
			string assetIdAsString = (string)args[0];
			// args[0] must be a numeric string; for example, "42" becomes 42. Any other text makes
			// int.Parse throw FormatException.
			int assetId = int.Parse(assetIdAsString);
			IList trackedItems = null;

			using (DBSession activeDBSession = DatabaseSession.Connect())
			{
                using (Inventory inventory = InventoryFactory.GetInstance(base.ClientCredentials))
				{
                    Asset asset = inventory.GetAsset(activeDBSession, assetId);
					ItemCollection trackedItemCollection = asset.GetViewableItems();

                    // ToList runs inside both using blocks, so the items are copied into DTOs
                    // before the inventory and the session are disposed.
                    trackedItems = trackedItemCollection.Select(item => new ItemDTO(item)).ToList();
				}
			}

			return trackedItems;
		}

		public IList GetViewableTrackedItems(params object[] args)
		{
			// args[0] must be a Guid string for an asset already stored through
			// StoreConnectedAsset.
			Guid assetGuid = new Guid((string) args[0]);
			ItemCollection trackedItemCollection = GetAsset(assetGuid).GetViewableItems();

            return trackedItemCollection.Select(item => new ItemDTO(item)).ToList();
		}

		public IList GetDeletedTrackedItems(params object[] args)
		{
			Guid assetGuid = new Guid((string)args[0]);
			ItemCollection trackedItemCollection = GetAsset(assetGuid).GetDeletedItems();

            return trackedItemCollection.Select(item => new ItemDTO(item)).ToList();
		}
	}
}
