using System;
using TrackIt.Core.Localization;

namespace TrackIt.Core.BOM.Common
{
    /// <summary>
    /// A layout of a list window (columns, order, sizes, as the client's grid states it). A
    /// "Default" view is shared; a "Local" view is one technician's copy of a default view
    /// (LinkedViewId names it) or a view of the technician's own (LinkedViewId -1).
    /// </summary>
    [Serializable]
    public class GridView : IBOMObject
    {
        public GridView()
        {
            LinkedViewId = -1;
        }

        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name the client knows the view by, such as "WebGrid.5".
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the list window the view is for, such as "WebGrid.HelpDesk".
        /// </summary>
        public string GridKey { get; set; }

        /// <summary>
        /// Gets or sets the label id of the view's name, 0 when the name is shown as it is.
        /// </summary>
        public int NameLabelId { get; set; }

        /// <summary>
        /// Gets or sets the kind of view, the name of a WebGridViewType.
        /// </summary>
        public string Type { get; set; }

        public int LinkedViewId { get; set; }

        /// <summary>
        /// Gets or sets the technician a local view belongs to, 0 for a default view.
        /// </summary>
        public int TechnicianId { get; set; }

        /// <summary>
        /// Gets or sets the layout the client's grid saved, as it sent it.
        /// </summary>
        public string WebLayout { get; set; }

        public DateTime LastModifiedDate { get; set; }

        /// <summary>
        /// Gets or sets the layout of a hardware tree view: an XML document whose elements name
        /// the hardware components and properties, with Display="0" on those hidden.
        /// </summary>
        public string Layout { get; set; }

        public void UpdateWebLayout(string state)
        {
            WebLayout = state;
            LastModifiedDate = DateTime.Now;
        }

        /// <summary>
        /// Gets the name to show, in the culture of the current thread.
        /// </summary>
        public string GetLocalizedName()
        {
            return NameLabelId > 0 ? new Localizer(System.Threading.Thread.CurrentThread.CurrentUICulture.Name).GetLabelLocalized(NameLabelId) : Name;
        }

        /// <summary>
        /// Copies the view. A deep copy is what a view holds only text and numbers, so both
        /// kinds are the same copy; asNew leaves the copy without an id, to be stored as a new
        /// view.
        /// </summary>
        public object Clone(bool deep, bool asNew)
        {
            var copy = (GridView)MemberwiseClone();
            if (asNew)
            {
                copy.Id = 0;
            }
            return copy;
        }
    }
}
