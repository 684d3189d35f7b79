using System;
using System.Collections.Generic;
using System.Linq;

namespace TrackIt.Application.Web.TrackItWeb.Models
{
    /// <summary>
    /// Stores all the Hardware Tree Viewpost preferences
    /// </summary>
    public class HardwareTreeViewPreferences
    {
        public int Other { get; set; }
        public int Computer { get; set; }
        public int Printer { get; set; }
        public int Router { get; set; }
        public int Switch { get; set; }
        public int Hub { get; set; }

        /// <summary>
        /// Asset type names are matched exactly, case-sensitive. An unknown name gives 0.
        /// </summary>
        public int GetViewId(string systemAssetTypeName)
        {
            switch (systemAssetTypeName)
            {
                case "Other":
                    return Other;
                case "Computer":
                    return Computer;
                case "Printer":
                    return Printer;
                case "Router":
                    return Router;
                case "Switch":
                    return Switch;
                case "Hub":
                    return Hub;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// An unknown asset type name is ignored silently, so nothing is stored for it.
        /// </summary>
        public void SetViewId(string systemAssetTypeName, int viewId)
        {
            switch (systemAssetTypeName)
            {

                case "Other":
                    Other = viewId;
                    break;
                case "Computer":
                    Computer = viewId;
                    break;
                case "Printer":
                    Printer = viewId;
                    break;
                case "Router":
                    Router = viewId;
                    break;
                case "Switch":
                    Switch = viewId;
                    break;
                case "Hub":
                    Hub = viewId;
                    break;
            }
        }
    }
    
    /// <summary>
    /// Stores all the grid View id's for a page using the Web Grid in the ASP.NET apps.
    /// </summary>
    public class WebGridViewPreferences
    {
        /// <summary>
        /// This is the name of the grid that was defined in the gridkeys.xml
        /// </summary>
        public string gridKey { get; set; }
        /// <summary>
        /// This is the View Name based on the results from the WebGrid.GetJsonData() as opposed to the 
        /// grvItems.ActiveViewIndex -  which returns an Index.
        /// </summary>
        public string activeViewName { get; set; }

        public WebGridViewPreferences() { }
        public WebGridViewPreferences(string gridKey, string activeViewName)
        {
            this.gridKey = gridKey;
            this.activeViewName = activeViewName;
        }
    }
    
    /// <summary>
    /// This is the object that is serialized to and from the Client as a cookie - where it is stored
    /// and preferences about the user are stored.
    /// </summary>
    public class WebUserPreferences
    {
        /// <summary>
        /// Floor for the announcement check date. Validate raises earlier dates to it, including
        /// the DateTime default of 0001-01-01 left by deserialization.
        /// </summary>
        private static readonly DateTime MinDateTime = new DateTime(1900, 1, 1);

        private const string DefaultModuleId = "HelpDesk";

        public List<WebGridViewPreferences> gridViewPreferences { get; set; }
        public HardwareTreeViewPreferences hardwareTreeViewPreferences { get; set; }
        public string defaultModuleId { get; set; }
        public bool newWorkOrderNotePanelCollapsed { get; set; }
        public bool stretchImage { get; set; }
        public DateTime AnnouncementCheckDate { get; set; }

        /// <summary>
        /// The collections are created here so a deserialized instance without them still has
        /// empty, non-null containers.
        /// </summary>
        public WebUserPreferences()
        {
            gridViewPreferences = new List<WebGridViewPreferences>();
            hardwareTreeViewPreferences = new HardwareTreeViewPreferences();
        }

        /// <summary>
        /// This returns the default values for a new user.  This is what is returned when a new user goes to 
        /// TrackIt!, and no cookie has been created for their settings preference.
        /// </summary>
        public static WebUserPreferences GetDefaultInstance()
        {
            WebUserPreferences prefs = new WebUserPreferences();
            prefs.gridViewPreferences.AddRange(new[] {
                new WebGridViewPreferences("WebGrid.HelpDesk", "WebGrid.5"),
                new WebGridViewPreferences("WebGrid.Inventory", "WebGrid.11"),
                new WebGridViewPreferences("WebGrid.Purchasing", "WebGrid.31"),
                new WebGridViewPreferences("WebGrid.AssetPrograms", "WebGrid.34"),
                new WebGridViewPreferences("WebGrid.AssetFiles", "WebGrid.39"),
                new WebGridViewPreferences("WebGrid.Library", "WebGrid.63"),
                new WebGridViewPreferences("WebGrid.ChangeManagement", "WebGrid.66")
            });
            prefs.defaultModuleId = DefaultModuleId;
            prefs.newWorkOrderNotePanelCollapsed = false;
            prefs.stretchImage = false;
            prefs.AnnouncementCheckDate = MinDateTime;
            return prefs;
        }

        /// <summary>
        /// Validates that All the prefrences are there 
        /// </summary>
        public void Validate()
        {
            // Only these module ids are accepted. A null or unrecognised id resets to the default.
            List<string> moduleIds = new List<string>(new[] { DefaultModuleId, "Inventory", "Solutions", "Purchasing", "Library", "ChangeManagement" });
            if (!moduleIds.Contains(defaultModuleId))
            {
                defaultModuleId = DefaultModuleId;
            }
            if (AnnouncementCheckDate < MinDateTime)
            {
                AnnouncementCheckDate = MinDateTime;
            }

            ValidateGridViewPreferences();
        }

        /// <summary>
        /// Adds only the missing grid keys, so a stored choice is kept. Duplicates already present
        /// are not removed, and the lookups below return the first match.
        /// </summary>
        private void ValidateGridViewPreferences()
        {
            if (gridViewPreferences.Find(p => p.gridKey == "WebGrid.HelpDesk") == null)
            {
                gridViewPreferences.Add(new WebGridViewPreferences("WebGrid.HelpDesk", "WebGrid.5"));
            }

            if (gridViewPreferences.Find(p => p.gridKey == "WebGrid.Inventory") == null)
            {
                gridViewPreferences.Add(new WebGridViewPreferences("WebGrid.Inventory", "WebGrid.11"));
            }

            if (gridViewPreferences.Find(p => p.gridKey == "WebGrid.Purchasing") == null)
            {
                gridViewPreferences.Add(new WebGridViewPreferences("WebGrid.Purchasing", "WebGrid.31"));
            }

            if (gridViewPreferences.Find(p => p.gridKey == "WebGrid.AssetPrograms") == null)
            {
                gridViewPreferences.Add(new WebGridViewPreferences("WebGrid.AssetPrograms", "WebGrid.34"));
            }

            if (gridViewPreferences.Find(p => p.gridKey == "WebGrid.AssetFiles") == null)
            {
                gridViewPreferences.Add(new WebGridViewPreferences("WebGrid.AssetFiles", "WebGrid.39"));
            }

            if (gridViewPreferences.Find(p => p.gridKey == "WebGrid.Library") == null)
            {
                gridViewPreferences.Add(new WebGridViewPreferences("WebGrid.Library", "WebGrid.63"));
            }

            if (gridViewPreferences.Find(p => p.gridKey == "WebGrid.ChangeManagement") == null)
            {
                gridViewPreferences.Add(new WebGridViewPreferences("WebGrid.ChangeManagement", "WebGrid.66"));
            }
        }

        /// <summary>
        /// This returns a value for the ActiveGridView value that should be sent back from the pages.
        /// </summary>
        public string GetActiveGridViewName(string gridKey)
        {
            // First throws InvalidOperationException when the key is absent, so call Validate on
            // deserialized preferences first.
            return gridViewPreferences.First(gvs => gvs.gridKey == gridKey).activeViewName;
        }

        /// <summary>
        /// Changes only the first entry with this key. An unknown key throws instead of adding an
        /// entry.
        /// </summary>
        public void SetActiveGridViewName( string gridKey, string activeGridViewName)
        {
            gridViewPreferences.First(gvs => gvs.gridKey == gridKey).activeViewName = activeGridViewName;
        }

        public int GetActiveHardwareTreeViewId(string systemAssetTypeName)
        {
            return hardwareTreeViewPreferences.GetViewId(systemAssetTypeName);
        }

        public void SetActiveHardwareTreeViewId(string systemAssetTypeName, int hardwareTreeViewId)
        {
            hardwareTreeViewPreferences.SetViewId(systemAssetTypeName, hardwareTreeViewId);
        }

        /// <summary>
        /// Returns the Client Side Nested classes that contains all the preferences about a users Client
        /// Preferences.  The names of the properties within the nested object are the same names as the
        /// clientside names to be serialized properly with the JSON.stringify on the clientSide
        /// </summary>
        public object GetClientSidePreferences()
        {
            // The anonymous type keeps the field names as they are, which the client script
            // expects. Grid, tree and date preferences are not sent to the client.
            return new { defaultModuleId, newWorkOrderNotePanelCollapsed, stretchImage };
        }
    }
}
