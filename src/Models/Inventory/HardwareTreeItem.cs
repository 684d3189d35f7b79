/*
 * Leaf entry of the hardware tree carrying a value; leaf is always true.
 */
namespace TrackIt.Application.Web.TrackItWeb.Models.Inventory
{
    public class HardwareTreeItem : HardwareTreeItemBase
    {
        public string value { get; set; }

        public bool leaf { get { return true; } }
    }
}
