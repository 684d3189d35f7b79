using System;
using TrackIt.Core.Credential;

namespace TrackIt.Business.Inventory
{
    /// <summary>
    /// The inventory business service.
    /// </summary>
    public class Inventory : IDisposable
    {
        public Inventory(SecurityCredentials credentials)
        {
            Credentials = credentials;
        }

        protected SecurityCredentials Credentials { get; private set; }

        /// <summary>
        /// Gets the inventory settings.
        /// </summary>
        public static InventoryConfigurationManager ConfigurationManager
        {
            get { return new InventoryConfigurationManager(); }
        }

        public void Dispose()
        {
        }
    }
}
