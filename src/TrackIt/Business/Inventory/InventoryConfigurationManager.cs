using TrackIt.Core.Configuration;

namespace TrackIt.Business.Inventory
{
    /// <summary>
    /// The inventory settings (App_Data/Configuration/TrackIt.Business.Inventory.xml).
    /// </summary>
    public class InventoryConfigurationManager
    {
        public const string ConfigurationLocatorKey = "TrackIt.Business.Inventory";

        /// <summary>
        /// Gets the general inventory settings.
        /// </summary>
        public GeneralInventoryConfiguration General
        {
            get { return new GeneralInventoryConfiguration(new SettingsFile(ConfigurationLocatorKey).GetBoolean("General", "allowExternalPONumbers", false)); }
        }
    }
}
