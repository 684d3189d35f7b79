/*
 * Branch of the hardware tree that holds leaves and nested nodes in data, in list order. The list
 * is created in the constructor and cannot be replaced, only changed through the add, push and
 * remove methods.
 */
using System.Collections.Generic;

namespace TrackIt.Application.Web.TrackItWeb.Models.Inventory
{
    public class HardwareTreeNode : HardwareTreeItemBase
    {
        public HardwareTreeNode()
        {
            this.data = new List<HardwareTreeItemBase>();
        }

        public List<HardwareTreeItemBase> data { get; private set; }

        public bool expanded { get; set; }

        public string iconCls { get; set; }

        public bool transfer { get; set; }

        public bool promote { get; set; }

        public void AddChild(HardwareTreeItemBase child)
        {
            this.data.Add(child);
        }

        /// <summary>
        ///     Use to add a folder
        /// </summary>
        public void PushChild(HardwareTreeItemBase child)
        {
            // Inserts at the front, so a child pushed later appears before earlier pushed and
            // appended children.
            this.data.Insert(0, child);
        }

        public bool RemoveChild(HardwareTreeItemBase child)
        {
            // Returns false when the child is not in the list.
            return this.data.Remove(child);
        }

        public bool isPropertiesNode { get; set; }
    }
}
