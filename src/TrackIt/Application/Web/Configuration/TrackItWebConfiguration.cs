/*
 * Loads the web settings from the configuration component at ConfigurationLocatorKey, all inside
 * the constructor: the Windows authentication flags, the pass-through domain and the custom links.
 * Values are fixed once the instance is built, so picking up changes means building a new
 * instance, as GetTrackItWebConfiguration does.
 */
using System;
using System.Collections.Generic;
using TrackIt.Application.Web.Base.Configuration;
using TrackIt.Core.Configuration;

namespace TrackIt.Application.Web.Configuration
{
	public class TrackItWebConfiguration : ConfigurationDataHandler
	{
		public const string ConfigurationLocatorKey = "TrackIt.Application.Web.TrackItWeb";
		private const string TechnicianWindowsAuthenticationSectionName = "TechnicianWindowsAuthentication";
		private const string CustomLinksSectionName = "CustomLinks";
		private const string AutoLoginEnabledNodeName = "autoLoginEnabled";
		private const string PassThroughEnabledNodeName = "passThroughEnabled";
		private const string PassThroughDomainNodeName = "passThroughDomain";
		private const string UrlAttributeName = "url";
		private const string TextAttributeName = "text";
		private const string VisibleAttributeName = "visible";

		private List<CustomLink> _customLinks;
		public TrackItWebConfiguration()
			: base(ConfigurationLocatorKey)
		{
			var windowsAuthenticationSection = ComponentRootSection.GetSubsection(TechnicianWindowsAuthenticationSectionName);
			var autoLoginEnabledParameter = windowsAuthenticationSection.GetStringParameter(AutoLoginEnabledNodeName);
			// True only when the parameter exists and its value equals "True" ignoring case; "yes"
			// or "1" gives false.
			IsAutoLoginEnabled = (autoLoginEnabledParameter != null) && String.Compare(autoLoginEnabledParameter.Value, bool.TrueString, true) == 0;
			var passThroughEnabledParameter = windowsAuthenticationSection.GetStringParameter(PassThroughEnabledNodeName);
			IsPassThroughEnabled = (passThroughEnabledParameter != null) && String.Compare(passThroughEnabledParameter.Value, bool.TrueString, true) == 0;
			PassThroughDomain = windowsAuthenticationSection.GetStringParameter(PassThroughDomainNodeName).Value;

			_customLinks = new List<CustomLink>();
			// A link is kept only when visible is "true" in any case and both url and text exist
			// and are not blank; a missing attribute is treated as absent rather than throwing.
			foreach (var customLink in ComponentRootSection.GetSubsection(CustomLinksSectionName).GetParameters())
			{
				var visibleAttr = customLink.Value.GetAttribute(VisibleAttributeName);
				var visible = (visibleAttr != null) && visibleAttr.Value.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
				var urlAttr = customLink.Value.GetAttribute(UrlAttributeName);
				var url = (urlAttr != null) ? urlAttr.Value : null;
				var textAttr = customLink.Value.GetAttribute(TextAttributeName);
				var text = (textAttr != null) ? textAttr.Value : null;
				if (visible && !String.IsNullOrWhiteSpace(url) && !String.IsNullOrWhiteSpace(text))
				{
					_customLinks.Add(new CustomLink(url, text));
				}
			}
		}

		public bool IsAutoLoginEnabled { get; private set; }

		public bool IsPassThroughEnabled { get; private set; }

		public string PassThroughDomain { get; private set; }

		/// <summary>
		/// Returns the list built by the constructor itself, not a copy.
		/// </summary>
		public List<CustomLink> CustomLinks
		{
			get { return _customLinks; }
		}
	}
}
