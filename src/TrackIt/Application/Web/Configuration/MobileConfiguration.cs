/*
 * Reads the mobile web settings once, in the constructor, from the configuration component at
 * ConfigurationLocatorKey, and exposes them as read-only properties. GetVisibleFields builds the
 * field list for each view. The announcement notification count and interval are parsed, and a
 * value that cannot be used falls back to its default with a logged warning. The comma-separated
 * culture list for number input fields is trimmed and lower-cased.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TrackIt.Core.Configuration;
using TrackIt.Utility.Common.Logging;

namespace TrackIt.Application.Web.Configuration
{
	public class MobileConfiguration : ConfigurationDataHandler
	{
		public const string ConfigurationLocatorKey = "TrackIt.Application.Web.Mobile";
		private const string ViewWorkOrderFieldsSectionName = "ViewWorkOrderFields";
		private const string ViewAssetFieldsSectionName = "ViewAssetFields";
        private const string ViewProgramFieldsSectionName = "ViewProgramFields";
		private const string ViewFileFieldsSectionName = "ViewFileFields";
		private const string ViewTitleFieldsSectionName = "ViewTitleFields";
		private const string ViewTrackedItemFieldsSectionName = "ViewTrackedItemFields";
		private const string AnnouncementsSectionName = "Announcements";
		private const string NotificationParameterName = "notification";
		private const string CountAttributeName = "count";
		private const string IntervalAttributeName = "interval";
		private const string MiscellaneousSectionName = "Miscellaneous";
		private const string UseNumberInputFieldsParameterName = "useNumberInputFields";
		private const int DefaultAnnouncementNotificationInterval = 5;
		private const int DefaultAnnouncementNotificationCount = 3;
		
		public const string UseNumberInputFieldsAllCultures = "*";
		public const string Auto = "auto";

		/// <summary>
		/// Set in the constructor: the count is 0 for "off", 1 for "once", 99999 for "continuous",
		/// otherwise a non-negative number or the default 3.
		/// </summary>
		private int _announcementNotificationCount;
		private int _announcementNotificationInterval;

		public MobileConfiguration()
			: base(ConfigurationLocatorKey)
		{
			ViewWorkOrderFields = GetVisibleFields(ViewWorkOrderFieldsSectionName);
			ViewAssetFields = GetVisibleFields(ViewAssetFieldsSectionName);
            ViewProgramFields = GetVisibleFields(ViewProgramFieldsSectionName);
			ViewFileFields = GetVisibleFields(ViewFileFieldsSectionName);
			ViewTitleFields = GetVisibleFields(ViewTitleFieldsSectionName);
			ViewTrackedItemFields = GetVisibleFields(ViewTrackedItemFieldsSectionName);

			var announcementsConfig = ComponentRootSection.GetSubsection(AnnouncementsSectionName);
			var notification = announcementsConfig.GetParameter(NotificationParameterName);
			// A negative, empty or non-numeric count falls back to 3 with a warning.
			if (!TryConvertCountToInteger(notification.GetAttributeValue(CountAttributeName), out _announcementNotificationCount))
			{
				_announcementNotificationCount = DefaultAnnouncementNotificationCount;
				Log.Warn("Unable to convert the mobile web configuration attribute {0}.{1}.{2} with value '{3}' to an integer. Using default value of {4}",
					AnnouncementsSectionName, NotificationParameterName, CountAttributeName, notification.GetAttributeValue(CountAttributeName),  DefaultAnnouncementNotificationCount);
			}
			// The interval accepts any integer, negatives included; only unparseable text falls
			// back to 5.
			if (!int.TryParse(notification.GetAttributeValue(IntervalAttributeName), out _announcementNotificationInterval))
			{
				_announcementNotificationInterval = DefaultAnnouncementNotificationInterval;
				Log.Warn("Unable to convert the mobile web configuration attribute {0}.{1}.{2} with value '{3}' to an integer. Using default value of {4}", 
					AnnouncementsSectionName, NotificationParameterName, IntervalAttributeName, notification.GetAttributeValue(IntervalAttributeName), DefaultAnnouncementNotificationInterval);
			}

			var miscConfig = ComponentRootSection.GetSubsection(MiscellaneousSectionName);
			// For example, " en-US, fr-FR ," becomes ["en-us", "fr-fr"]; empty entries are dropped
			// by the split.
			string useNumberInputFieldsConfig = miscConfig.GetStringParameter(UseNumberInputFieldsParameterName).Value.Trim();
			string[] cultures = useNumberInputFieldsConfig.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
			UseNumberInputFieldsForCultures = cultures.Select(culture => culture.Trim().ToLowerInvariant()).ToList();
		}

		public ArrayList ViewWorkOrderFields { get; private set; }
		public ArrayList ViewAssetFields { get; private set; }
        public ArrayList ViewProgramFields { get; private set; }
		public ArrayList ViewFileFields { get; private set; }
		public ArrayList ViewTitleFields { get; private set; }
		public ArrayList ViewTrackedItemFields { get; private set; }
		public int AnnouncementNotificationCount { get { return _announcementNotificationCount; } }
		public int AnnouncementNotificationInterval { get { return _announcementNotificationInterval; } }
		public List<string> UseNumberInputFieldsForCultures { get; private set; }

		/// <summary>
		/// Keeps parameters whose visible attribute is "true" or "auto" in any case, as Pair(name,
		/// isAuto). For example, visible="Auto" yields (name, true), visible="TRUE" yields (name,
		/// false), and "false" is skipped.
		/// </summary>
		private ArrayList GetVisibleFields(string sectionName)
		{
			var fields = new ArrayList();
			foreach (var item in ComponentRootSection.GetSubsection(sectionName).GetParameters())
			{
				if (item.Value.GetAttribute("visible").Value.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase)
					|| item.Value.GetAttribute("visible").Value.Equals(Auto, StringComparison.OrdinalIgnoreCase))
				{
					fields.Add(new Pair<string, bool>(item.Key, item.Value.GetAttribute("visible").Value.Equals(Auto, StringComparison.OrdinalIgnoreCase)));
				}
			}

			return fields;
		}

		/// <summary>
		/// Returns false for null, empty, negative or non-numeric text, and matches the keywords
		/// case-insensitively. On failure, countValue may hold the default, 0, or the negative
		/// number, so the constructor replaces it.
		/// </summary>
		private bool TryConvertCountToInteger(string countStr, out int countValue)
		{
			bool ret = false;
			countValue = DefaultAnnouncementNotificationCount;
			if (!string.IsNullOrEmpty(countStr))
			{
				if (countStr.ToLower() == "off")
				{
					countValue = 0;
					ret = true;
				}
				else if (countStr.ToLower() == "once")
				{
					countValue = 1;
					ret = true;
				}
				else if (countStr.ToLower() == "continuous")
				{
					countValue = 99999;
					ret = true;
				}
				else if (int.TryParse(countStr, out countValue))
				{
					ret = countValue >= 0;
				}
			}
			return ret;
		}
	}
}
