/*
 * Fields shared by hardware tree leaves and nodes: name, status and pv.
 */
namespace TrackIt.Application.Web.TrackItWeb.Models.Inventory
{
    public class HardwareTreeItemBase
    {
        public string name { get; set; }

        public string status { get; set; }

        public int pv { get; set; }
    }
}
