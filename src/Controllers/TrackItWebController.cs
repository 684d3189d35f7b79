/*
 * Gives the web controllers session-backed access to the current technician and their preferences,
 * and turns audit log entries into display items. FormatAuditTrailItems handles the entries in
 * order. For each one it builds an upper-case key, looks up the display configuration and the
 * localized label, extracts old and new values by data type, picks a localized format, and then
 * emits either a parent group or a child item. A child attaches to the latest earlier parent with
 * the same record key, so the order of the entries decides the grouping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Application.Web.Configuration;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.TrackItWeb.Models;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.Configuration;
using TrackIt.Core.Licensing;

namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
	public class TrackItWebController : TrackItController
	{
		/// <summary>
		/// The SessionHelper property below casts the base helper to this type, so a different type
		/// returned here would make that cast throw.
		/// </summary>
		protected override SessionHelperBase CreateSessionHelper()
		{
			return new SessionHelper(this);
		}

		protected new SessionHelper SessionHelper
		{
			get { return (SessionHelper)base.SessionHelper; }
		}

		protected new TechnicianInfo TechnicianInfo
		{
			get { return SessionHelper.TechnicianInfo; }
		}

		protected WebUserPreferences GetUserPreferences()
		{
			return SessionHelper.WebUserPreferences;
		}

		/// <summary>
		/// Always replaces the preferences held in the session and returns the same instance. Only
		/// when save is true are they also written through UserPreferencesManager under the current
		/// technician's id.
		/// </summary>
		protected WebUserPreferences SetUserPreferences(WebUserPreferences preferences, bool save)
		{
			if (save)
			{
				UserPreferencesManager.Set(SessionHelper.TechnicianInfo.Id, preferences);
			}
			SessionHelper.WebUserPreferences = preferences;
			return preferences;
		}

		/// <summary>
		/// Root elements are Pair&lt;string, List&lt;object&gt;&gt; for parent groups,
		/// Pair&lt;string, string, object, object&gt; for dates (format, label, old, new left
		/// unformatted), or OneItem&lt;string&gt; holding finished text. A null config applies no
		/// display modes and uses the default formats.
		/// </summary>
		protected List<object> FormatAuditTrailItems(List<AutoLogEntry> entries, AuditTrailConfiguration config)
		{
			var items = new List<object>();
			var parents = new List<AuditTrailParentItem>();
			foreach (var entry in entries)
			{
				// get the key for prettification look up
				var itemKey = BuildAuditTrailItemKey(entry.Identifier.TableName, entry.Identifier.ColumnName);

				// get the label of the formatted item
				var label = GetLocalizedItemName(itemKey);

				// get our item configuration
				var entryKey = BuildAuditTrailEntryKey(entry);
				// Without configuration every entry is shown. With it, an entry is dropped when it
				// has Hidden, or when it has IgnoreOld and is a delete.
				var itemConfig = config != null ? config.GetItemConfiguration(itemKey, entry.ActivitySystemResourceId) : null;

				// check for hide modes
				if (itemConfig == null
					|| (!itemConfig.HasMode(AuditTrailDisplayMode.Hidden)
						&& !(itemConfig.HasMode(AuditTrailDisplayMode.IgnoreOld) && entry.InsertUpdateDeleteCode == InsertUpdateDeleteCodeType.Delete)))
				{
					// extract the values
					object oldValue = null;
					object newValue = null;
					// A DateTime.MinValue date becomes null. An Int with a convenience value shows
					// its text, or "id - text" under AppendId (7 and "Open" give "7 - Open"). A
					// plain Int becomes a boolean label under Boolean mode, or otherwise its
					// number. Other data types leave both values null.
					switch (entry.DbChangeLogDataType)
					{
						case DbChangeLogDataType.Date:
							oldValue = entry.DateValueOld == DateTime.MinValue ? null : (object)entry.DateValueOld;
							newValue = entry.DateValueNew == DateTime.MinValue ? null : (object)entry.DateValueNew;
							break;

						case DbChangeLogDataType.Int:
							if (entry.HasConvenienceValue)
							{
								if (itemConfig != null && itemConfig.HasMode(AuditTrailDisplayMode.AppendId))
								{
									oldValue = String.Format("{0} - {1}", entry.IntValueOld, entry.StringValueOld);
									newValue = String.Format("{0} - {1}", entry.IntValueNew, entry.StringValueNew);
								}
								else
								{
									oldValue = entry.StringValueOld;
									newValue = entry.StringValueNew;
								}
							}
							else if (itemConfig != null && itemConfig.HasMode(AuditTrailDisplayMode.Boolean))
							{
								oldValue = GetBooleanString(entry.IntValueOld);
								newValue = GetBooleanString(entry.IntValueNew);
							}
							else
							{
								oldValue = (entry.IntValueOld != null) ? entry.IntValueOld.ToString() : null;
								newValue = (entry.IntValueNew != null) ? entry.IntValueNew.ToString() : null;
							}
							break;

						case DbChangeLogDataType.NVarChar:
							oldValue = entry.StringValueOld;
							newValue = entry.StringValueNew;
							break;

						case DbChangeLogDataType.Text:
							oldValue = entry.TextValueOld;
							newValue = entry.TextValueNew;
							break;
					}

					// Runs after extraction, so it clears the old value for every data type; on an
					// update, the null old value then selects the insert format.
					if (itemConfig != null && itemConfig.HasMode(AuditTrailDisplayMode.IgnoreOld))
					{
						oldValue = null;
					}

					// determine the format to use
					var formatId = GetAuditTrailItemFormatMetadataId(entry, itemConfig, oldValue, newValue);

					// get the format value
					var format = Localizer.GetLabelLocalized(formatId);

					// decide how to interpret it
					if (itemConfig != null && itemConfig.HasMode(AuditTrailDisplayMode.Parent))
					{
						// conver to key
						var text = String.Format(format, label);
						// With AppendId, a parent whose primary key is 42 gets " [42]" after its
						// formatted label.
						if (itemConfig.HasMode(AuditTrailDisplayMode.AppendId))
						{
							text += string.Format(" [{0}]", entry.PkValue);
						}

						// The root pair shares the parent's Children list, so children attached
						// later appear inside this entry.
						var item = new AuditTrailParentItem(entryKey, text);
						parents.Add(item);
						items.Add(new Pair<string, List<object>>(item.Text, item.Children));
					}
					else
					{
						object item;
						// Non-date formats receive the label as {0}, the old value as {1} and the
						// new value as {2}.
						if (entry.DbChangeLogDataType == DbChangeLogDataType.Date)
						{
							item = new Pair<string, string, object, object>(format, label, oldValue, newValue);
						}
						else
						{
							item = new OneItem<string>(String.Format(format, label, oldValue, newValue));
						}

						// if we find the parent, add to the latest one with this key, otherwise put it in the root
						var parent = parents.LastOrDefault(_ => String.Equals(_.Key, entryKey, StringComparison.OrdinalIgnoreCase));
						// Only parents met earlier in the loop can match, so a child that comes
						// before its parent goes to the root list.
						if (parent != null)
							parent.Children.Add(item);
						else
							items.Add(item);
					}
				}
			}
			return items;
		}

		/// <summary>
		/// ("Task", "Status") gives "TASK.STATUS", an empty table gives "STATUS", and an empty or
		/// null result is returned unchanged.
		/// </summary>
		private static string BuildAuditTrailItemKey(string tableName, string columnName)
		{
			var retVal = string.IsNullOrEmpty(tableName) ? columnName : tableName + "." + columnName;
			if (!string.IsNullOrEmpty(retVal))
				return retVal.ToUpper();
			return retVal;
		}

		/// <summary>
		/// Joins PkTableName and PkValue with a dot, e.g. "Task.42". Parents and children share
		/// this key, and it is compared case-insensitively.
		/// </summary>
		private static string BuildAuditTrailEntryKey(AutoLogEntry entry)
		{
			return String.Format("{0}.{1}", entry.Identifier.PkTableName, entry.PkValue);
		}

		/// <summary>
		/// The label id is the key's string hash with positive values negated; an empty or null key
		/// is returned as the label itself.
		/// </summary>
		private string GetLocalizedItemName(string itemKey)
		{
			if (!string.IsNullOrEmpty(itemKey))
			{
				// localization is based on a converted hashcode
				var hash = itemKey.GetHashCode();

				// keep it negative
				if (hash > 0) hash = -hash;

				return Localizer.GetLabelLocalized(hash);
			}
			return itemKey;
		}

		/// <summary>
		/// Precedence is Parent, then ObjectReference, then CustomFormat (which uses the
		/// configuration's MetadataId), then the defaults. A change code not matched by a switch
		/// leaves -1.
		/// </summary>
		private static int GetAuditTrailItemFormatMetadataId(AutoLogEntry entry, AuditTrailItemConfiguration config, object oldValue, object newValue)
		{
			var formatId = -1;
			if (config != null && config.HasMode(AuditTrailDisplayMode.Parent))
			{
				switch (entry.InsertUpdateDeleteCode)
				{
					case InsertUpdateDeleteCodeType.Insert:
						formatId = 1429;
						break;

					case InsertUpdateDeleteCodeType.Update:
						formatId = 1431;
						break;

					case InsertUpdateDeleteCodeType.Delete:
						formatId = 1430;
						break;
				}
			}
			else if (config != null && config.HasMode(AuditTrailDisplayMode.ObjectReference))
			{
				switch (entry.InsertUpdateDeleteCode)
				{
					case InsertUpdateDeleteCodeType.Insert:
						formatId = 1438;
						break;

					case InsertUpdateDeleteCodeType.Update:
						formatId = 1440;
						break;

					case InsertUpdateDeleteCodeType.Delete:
						formatId = 1439;
						break;
				}
			}
			else if (config != null && config.HasMode(AuditTrailDisplayMode.CustomFormat))
			{
				formatId = config.MetadataId;
			}
			else switch (entry.InsertUpdateDeleteCode)
			{
				case InsertUpdateDeleteCodeType.Insert:
					formatId = 1435;
					break;

				// Old "" with new "Open" takes the insert format 1435, old "Open" with new null
				// takes 1437, and two non-empty values take 1436.
				case InsertUpdateDeleteCodeType.Update:
					// if the new or old value is empty, overload the "from" value to be "empty" and let it become "NULL" if the other value isn't empty
					if (oldValue == null || (oldValue is string && string.IsNullOrEmpty((string)oldValue)))
						formatId = 1435;
					else if (newValue == null || (newValue is string && string.IsNullOrEmpty((string)newValue)))
						formatId = 1437;
					else
						formatId = 1436;
					break;

				case InsertUpdateDeleteCodeType.Delete:
					formatId = 1434;
					break;
			}
			return formatId;
		}

		/// <summary>
		/// Null stays null; zero maps to label 592 and any other number to 591.
		/// </summary>
		private string GetBooleanString(int? value)
		{
			if (value == null)
				return null;
			return Localizer.GetLabelLocalized(value == 0 ? 592 : 591);
		}

		/// <summary>
		/// With force, the cached checksum for the mobile locator is reset first; either way a new
		/// instance is built, which reads its settings in its constructor.
		/// </summary>
		protected MobileConfiguration GetMobileConfiguration(bool force)
		{
			if (force)
			{
				using (var conf = ConfigurationFactory.GetInstance())
				{
					conf.ResetClientCacheChecksum(ConfigurationLocatorFactory.GetRampConfigurationLocator(MobileConfiguration.ConfigurationLocatorKey));
				}
			}
			return new MobileConfiguration(); 
		}

		/// <summary>
		/// Same pattern as GetMobileConfiguration, for the web locator key.
		/// </summary>
		protected TrackItWebConfiguration GetTrackItWebConfiguration(bool force)
		{
			if (force)
			{
				using (var conf = ConfigurationFactory.GetInstance())
				{
					conf.ResetClientCacheChecksum(ConfigurationLocatorFactory.GetRampConfigurationLocator(TrackItWebConfiguration.ConfigurationLocatorKey));
				}
			}
			return new TrackItWebConfiguration();
		}

		/// <summary>
		/// Opens a licensing instance for the client credentials and disposes it after one lookup;
		/// a missing license counts as not licensed.
		/// </summary>
		protected bool IsItemLicensed(LicenseItemName licenseItemName)
		{
			using (var licensing = LicensingFactory.GetInstance(this.ClientCredentials))
			{
				var license = licensing.GetLicense();

                return license != null && license.IsItemLicensed(licenseItemName);
			}
		}
	}
}
