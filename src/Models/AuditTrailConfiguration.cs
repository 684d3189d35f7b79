using System;
using System.Collections.Generic;
using System.Linq;
using TrackIt.Core.BOM.Administration;

namespace TrackIt.Application.Web.TrackItWeb.Models
{
    /// <summary>
    /// Configuration items for the audit trail grid
    /// </summary>
    public class AuditTrailConfiguration : List<AuditTrailItemConfiguration>
    {
        /// <summary>
        /// An item tied to the given activity wins; otherwise the key-only item with activity -1 is
        /// used. Keys compare without case.
        /// </summary>
        public AuditTrailItemConfiguration GetItemConfiguration(string key, int? activityId)
        {
            AuditTrailItemConfiguration result = null;

            // A null or negative activity skips the specific lookup and goes straight to the
            // key-only fallback.
            if (activityId.HasValue && activityId >= 0)
            {
                // SingleOrDefault throws if two items share the same key and activity, so each
                // pair must be unique.
                result = this
                  .SingleOrDefault(item => string.Equals(item.ItemKey, key, StringComparison.OrdinalIgnoreCase)
                                    && item.ActivityId == activityId);
            }

            //If no results were found based on an activity, then look at the key only
            if (result == null)
            {
                result = this
                .SingleOrDefault(item => string.Equals(item.ItemKey, key, StringComparison.OrdinalIgnoreCase)
                                    && item.ActivityId == -1);
            }
            return result;
        }
    }

  /// <summary>
  /// One configured grid column
  /// </summary>
  public class AuditTrailItemConfiguration
  {
    public string ItemKey { get; set; }

    public AuditTrailDisplayMode DisplayMode { get; set; }

    public int MetadataId { get; set; }

    public int ActivityId { get; set; }

    public AuditTrailItemConfiguration()
    {
      // -1 marks an item that applies to any activity and is the one used in the fallback lookup.
      ActivityId = -1;
    }

    public AuditTrailItemConfiguration(string key, AuditTrailDisplayMode displayMode)
      : this()
    {
      ItemKey = key;
      DisplayMode = displayMode;
    }

    public bool HasMode(AuditTrailDisplayMode option)
    {
      // True only when every flag in the option is set, so a combined option needs all of its
      // bits.
      return (DisplayMode & option) == option;
    }
  }

  /// <summary>
  /// Represents a any given item in the audit trail 
  /// </summary>
  class AuditTrailParentItem
  {
    public string Key { get; set; }    
    public string Text { get; set; }
    public List<object> Children { get; private set; }

    public AuditTrailParentItem(string key, string text)
    {
      Key = key;      
      Text = text;
      // Children starts empty and the list itself cannot be replaced, only filled.
      Children = new List<object>();
    }
  }
}
