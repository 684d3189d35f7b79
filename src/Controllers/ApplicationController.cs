/*
 * An ASP.NET MVC controller that serves the desktop and mobile shell pages of the web client, plus
 * a set of JSON endpoints for announcements, the about box, error reporting and e-mail. Main and
 * Mobile first check for a valid client session. They then gather per-user data into ViewBag:
 * identity, preferences, licensed items, authorized operations, configuration switches, and
 * culture-specific number and date formats. Without a valid session they redirect to the login
 * page. The announcement endpoints read the technician's stored preferences, and may rewrite them,
 * using the last announcement check date to decide which items are new. Private helpers turn .NET
 * currency and date/time patterns into client-side format strings. Every JsonResult action wraps
 * any failure in a JsonActionException carrying an action-specific error code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using System.Text.RegularExpressions;
using Microsoft.Security.Application;
using TrackIt.Application.Web.Base.Configuration;
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Application.Web.Base.Models;
using TrackIt.Application.Web.Configuration;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.Framework.Mvc.Attribute;
using TrackIt.Application.Web.TrackItWeb.Models;
using TrackIt.Application.Web.TrackItWeb.Models.Application;
using TrackIt.Business.Administration;
using TrackIt.Business.ChangeManagement;
using TrackIt.Business.HelpDesk;
using TrackIt.Business.Inventory;
using TrackIt.Business.Library;
using TrackIt.Business.Purchasing;
using TrackIt.Business.SoftwareLicensing;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.BOM.Notification;
using TrackIt.Core.Configuration;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Licensing;
using TrackIt.Core.ServiceManagement;
using TrackIt.Core.Security;
using TrackIt.Core.SystemNotification;
using TrackIt.Core.Credential;
using TrackIt.Core.ClientSession;
using TrackIt.Business.Cache;
using TrackIt.Framework.ErrorHandling;
using Attachment = TrackIt.Core.BOM.Notification.Attachment;
using TrackIt.Core.SessionManagement;

namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    /// <summary>
    /// Controller whose actions share the private helpers below. Several helpers open and dispose
    /// their own service instances per call, so calling a helper twice repeats the lookup.
    /// </summary>
    public class ApplicationController : TrackItWebController
    {
        /// <summary>
        /// Marker compared case-insensitively against each custom link URL. A URL equal to it, such
        /// as "{OnlineHelp}", is replaced with the desktop online help URL.
        /// </summary>
        private const string OnlineHelpPlaceHolder = "{onlineHelp}";

        /// <summary>
        /// NoStore with a zero duration keeps the shell page out of every cache, so each request
        /// re-checks the session and rebuilds the per-user data.
        /// </summary>
        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "*")]
        public ActionResult Main()
        {
            // Both conditions must hold to render the page; a missing or invalid session falls
            // through to the login redirect below.
            if (ClientSession != null &&
                ClientSession.IsValid())
            {
                // Set localized client-side metadata used to instantiate the menus
                ViewBag.Culture = ClientSession.UserCultureName;
                // The metadata is produced for the user's culture from the physical UIMetadata
                // scripts folder, using the desktop file names. Mobile passes the
                // "UIMetadataMobile" names instead.
                ViewBag.MetadataVersion = MetadataManager.GenerateJavaScript(ViewBag.Culture,
                                                                             Server.MapPath(UrlHelperExtensions.GetContentFolderVirtualPath() + "scripts/UIMetadata/"),
                                                                             "UIMetadata",
                                                                             "UIFieldIdsInUse.txt");
                // GetEnvironment consumes and clears the session's ClientOpenedTabs value, so only
                // the first call after it is set receives it.
                ViewBag.Environment = GetEnvironment();

                // Flags the change management policy entities for a cache refresh each time the
                // desktop shell is loaded.
                RefreshEntityCache();
                
                return View();
            }

            // TempData survives the redirect, so the login page can show this localized message
            // once.
            TempData["ErrorMessage"] = Localizer.GetLabelLocalized(7778);
            return RedirectToAction("LogIn", "Account");
        }

        [OutputCache(NoStore = true, Duration = 0, VaryByParam = "*")]
        public ActionResult Mobile()
        {
            if (ClientSession != null &&
                ClientSession.IsValid())
            {
                // Read once here for the number-input decision; the announcement settings are read
                // separately through GetAnnouncementNotificationConfiguration.
                MobileConfiguration mobileConfiguration = GetMobileConfiguration(false);

                ViewBag.UserId = TechnicianInfo.Id;
                ViewBag.UserName = ClientCredentials.FullName;
                ViewBag.Culture = ClientSession.UserCultureName;

                // Falls back to default preferences when the technician has none stored, then
                // passes them through SetUserPreferences with false before extracting the
                // client-side subset.
                WebUserPreferences webUserPreferences = ReadUserPreferences();
                SetUserPreferences(webUserPreferences, false);
                ViewBag.UserPreferences = webUserPreferences.GetClientSidePreferences();

                ViewBag.LicensedItems = GetLicensedItemNames();
                ViewBag.AuthorizedOperations = GetAuthorizedOperationNames();
                ViewBag.IsAdministrator = IsAdministrator();

                ViewBag.ConfigurationOptions = GetConfigurationOptions();
                ViewBag.SystemCulture = GetSystemCultureInfo();
                ViewBag.UserCulture = GetUserCultureInfo();

                // Same generation as in Main, but with the mobile metadata and field-id file
                // names.
                ViewBag.MetadataVersion = MetadataManager.GenerateJavaScript(ClientSession.UserCultureName,
                                                                             Server.MapPath(UrlHelperExtensions.GetContentFolderVirtualPath() + "scripts/UIMetadata/"),
                                                                             "UIMetadataMobile",
                                                                             "UIFieldIdsInUseMobile.txt");
                // Passes true here, while the desktop environment and custom links pass false.
                ViewBag.OnlineHelpUrl = GetOnlineHelpUrl(true);

                ViewBag.AnnouncementNotificationConfiguration = GetAnnouncementNotificationConfiguration();

                // True when the configured list contains the wildcard "*" or the user's culture
                // name in lower case. For example, culture fr-CA is looked up as "fr-ca", so
                // entries must be written in lower case to match.
                ViewBag.UseNumberInputFields = (mobileConfiguration.UseNumberInputFieldsForCultures.Contains("*") ||
                                                mobileConfiguration.UseNumberInputFieldsForCultures.Contains(GetUserCulture().Name.ToLowerInvariant()));

                return View();
            }

            // Unlike Main, no error message is stored; the isMobile route value sends the user to
            // the mobile variant of the login page.
            return RedirectToAction("LogIn", "Account", new { isMobile = true });
        }

        #region Announcements

        /// <summary>
        /// With updateLastCheckDate false, the stored check date is left as it was, so the same
        /// announcements keep their New flag on the next call.
        /// </summary>
        [RequiresDBSession]
        public JsonResult GetAnnouncements(bool updateLastCheckDate = true)
        {
            try
            {
                // The connection stays open for the administration calls and the preference save,
                // and is disposed when the block ends.
                using (DBSession databaseSession = DatabaseSession.Connect())
                using (Administration administration = AdministrationFactory.GetInstance(ClientCredentials))
                {
                    WebUserPreferences webUserPreferences = GetUserPreferences();
                    // Captured before it is overwritten below, so New is judged against the
                    // previous visit. An announcement created at 10:05 is New if the last check
                    // was at 10:00.
                    DateTime lastCheckDate = webUserPreferences.AnnouncementCheckDate.ToLocalTime();
                    if (updateLastCheckDate)
                    {
                        // Stamped with the current local time; the next call marks only
                        // announcements created after this moment as New.
                        webUserPreferences.AnnouncementCheckDate = DateTime.Now;
                    }

                    AnnouncementCollection announcementCollection = administration.GetAllAnnouncements(DatabaseSession);

                    // The preferences are saved back even when the check date was not changed.
                    SetUserPreferences(webUserPreferences, true);

                    // One instant is used for every expiration test, so all announcements are
                    // filtered against the same time.
                    DateTime now = DateTime.Now;

                    // Only unexpired announcements are returned. Each message goes through
                    // AntiXss.GetSafeHtmlFragment because the client renders it as HTML.
                    return JsonSuccessResult(announcementCollection.Where(a => a.ExpirationDate > now)
                                                                   .Select(a => new
                                                                       {
                                                                           Id = a.Id,
                                                                           CreatedDate = a.CreatedDate,
                                                                           CreatedBy = a.CreatedBy,
                                                                           Message = Microsoft.Security.Application.AntiXss.GetSafeHtmlFragment(a.Message),
                                                                           New = (a.CreatedDate > lastCheckDate)
                                                                       }));
                }
            }
            catch (Exception e)
            {
                throw new JsonActionException(e,
                                              ApplicationWebErrorCode.GetAnnouncements);
            }
        }

        [RequiresDBSession]
        public JsonResult GetNewAnnouncementCount()
        {
            try
            {
                using (DBSession databaseSession = DatabaseSession.Connect())
                using (Administration administration = AdministrationFactory.GetInstance(ClientCredentials))
                {
                    // Counts against the stored check date converted to UTC, whereas
                    // GetAnnouncements converts it to local time for its own comparison. This
                    // action reuses the GetAnnouncements error code.
                    return JsonSuccessResult(administration.GetNewAnnouncementCount(DatabaseSession, GetUserPreferences().AnnouncementCheckDate.ToUniversalTime()));
                }
            }
            catch (Exception e)
            {
                throw new JsonActionException(e,
                                              ApplicationWebErrorCode.GetAnnouncements);
            }
        }

        #endregion

        #region Copyright notice

        /// <summary>
        /// Returns a plain string rather than a JSON success wrapper, with response compression
        /// applied by the Compress attribute.
        /// </summary>
        [Compress]
        public string GetCopyrightMessage()
        {
            return GetCopyrightMessageInternal();
        }

        #endregion

        #region Get About Box information

        /// <summary>
        /// Builds the about-box data from the current license, the request, the default connection
        /// configuration and a localized product label.
        /// </summary>
        [RequiresDBSession]
        public JsonResult GetSessionInfo()
        {
            try
            {
                using (Licensing licensing = LicensingFactory.GetInstance(ClientCredentials))
                {
                    // Serial number, company, expiry and the named and concurrent user quantities
                    // all come from this single license object.
                    License license = licensing.GetLicense();

                    return JsonSuccessResult(new 
                                                {
                                                    TechnicianLogin = TechnicianInfo.Login,
                                                    LicenseKey = license.SerialNumber,
                                                    WebClientVersion = ClientVersion.ToString(),
                                                    BrowserVersion = string.Format("{0} {1}", Request.Browser.Browser, Request.Browser.Version),
                                                    CompanyName = license.CompanyName,
                                                    ExpirationDate = license.ValidToDateAsString,
                                                    LicensedClients = license.GetLicenseItem(LicenseItemName.NamedUsers)
                                                                             .Quantity,
                                                    LicensedConcurrentClients = license.GetLicenseItem(LicenseItemName.ConcurrentUsers)
                                                                                       .Quantity,
                                                    JavaWebServerVersion = Request.ServerVariables["SERVER_SOFTWARE"],
                                                    JavaWebServerProtocol = Request.ServerVariables["SERVER_PROTOCOL"],
                                                    JavaWebServerIP = Request.ServerVariables["LOCAL_ADDR"],
                                                    ClientMachineIP = Request.ServerVariables["REMOTE_ADDR"],
                                                    ServerVersion = ProductVersion.ToString(),
                                                    ServerName = DataAccess.ConfigurationManager.ConnectionInformationConfiguration.Default.Server,
                                                    DatabaseName = DataAccess.ConfigurationManager.ConnectionInformationConfiguration.Default.Database,
                                                    ProductName = Localizer.GetLocalizedMetadata(7301)
                                                                           .Label,
                                                });
                }
            }
            catch (Exception e)
            {
                throw new JsonActionException(e,
                                              ApplicationWebErrorCode.GetAboutBoxInfo);
            }
        }

        /// <summary>
        /// Request validation is turned off because the message and stack trace arguments can
        /// contain angle brackets and other markup-like text.
        /// </summary>
        [ValidateInput(false)]
        public JsonResult GetSupportWebSiteURL(string errorId, string exceptionType, string message, string stackTrace)
        {
            try
            {
                // The URL comes back from PostErrorInformationToSupportWebsite after it is given
                // the error details, and is returned under ErrorUrl.
                string supportedWebsiteURL = PostErrorInformationToSupportWebsite(errorId, exceptionType, message, stackTrace);
                return JsonSuccessResult(new
                                            {
                                                ErrorUrl = supportedWebsiteURL,
                                            });
            }
            catch (Exception e)
            {
                throw new JsonActionException(e,
                                              ApplicationWebErrorCode.GetSupportWebSiteURL);
            }
        }
        
        #endregion Get About Box information

        /// <summary>
        /// Request validation is turned off because the posted e-mail JSON can carry HTML. Order
        /// matters: the message is built from the DTO, attachments staged under its guid are added,
        /// and only then is it sent.
        /// </summary>
        [ValidateInput(false)]
        public JsonResult SendEmail()
        {
            try
            {
                // The whole e-mail arrives as a JSON string in the "emailDTO" request field rather
                // than as bound action parameters.
                EmailDTO emailDTO = System.Web.Helpers.Json.Decode<EmailDTO>(Request["emailDTO"]);
                Message message = new Message();
                // Copies the DTO fields into the new message, with the current user's full name
                // supplied as the sender.
                emailDTO.UpdateMessage(ClientCredentials.FullName, message);

                // Attachments are staged per guid before sending; each listed one is read back as
                // bytes by type, e-mail id, guid and file name.
                List<AttachmentDTO> addedAttachments = AttachmentService.GetAddedAttachments(emailDTO.Guid);
                foreach (AttachmentDTO attachmentDTO in addedAttachments)
                {
                    byte[] data = AttachmentService.Get(BaseAttachmentType.Email,
                                                        emailDTO.Id,
                                                        emailDTO.Guid,
                                                        attachmentDTO.Name);
                    message.Attachments.Add(new Attachment(attachmentDTO.Name,
                                                           data));
                }

                // Any send failure propagates to the catch block and is reported with the
                // SendEmail error code.
                Email.Send(message);

                return JsonSuccessResult();
            }
            catch (Exception e)
            {
                throw new JsonActionException(e,
                                              ApplicationWebErrorCode.SendEmail);
            }
        }

        /// <summary>
        /// Discards the attachments staged under the given guid; the guid is also attached to any
        /// error raised.
        /// </summary>
        [RequiresDBSession,
         Compress]
        public JsonResult UnlockEmail(Guid guid)
        {
            try
            {
                AttachmentService.ClearPendingAttachments(guid,
                                                          BaseAttachmentType.Email);
                return JsonSuccessResult();
            }
            catch (Exception e)
            {
                throw new JsonActionException(e,
                                              ApplicationWebErrorCode.ClearEmailAttachments,
                                              guid);
            }
        }

        /// <summary>
        /// Assembles the object the desktop shell receives as its environment. It reads
        /// ClientOpenedTabs before clearing the session copy, so the value is delivered exactly
        /// once.
        /// </summary>
        private object GetEnvironment()
        {
            string clientOpenedTabs = SessionHelper.ClientOpenedTabs;
            TrackItWebConfiguration configuration = GetTrackItWebConfiguration(true);
            // Clear the cached value now that we have transmitted it to the client
            SessionHelper.ClientOpenedTabs = null;

            return new
                {
                    ID = TechnicianInfo.Id,
                    FullName = ClientCredentials.FullName.Replace("\"", "\\\""),
                    IsAdministrator = IsAdministrator(),
                    OnlineHelpUrl = GetOnlineHelpUrl(false),
                    SurveyUrl = GetSurveyUrl(),
                    UserPreferences = SetUserPreferences(ReadUserPreferences(), false).GetClientSidePreferences(),
                    LicensedItems = GetLicensedItemNames(),
                    AuthorizedOperations = GetAuthorizedOperationNames(),
                    ConfigurationOptions = GetConfigurationOptions(),
                    SystemCulture = GetSystemCultureInfo(),
                    UserCulture = GetUserCultureInfo(),
                    CustomLinks = ReplacePlaceholdersInCustomLinks(configuration.CustomLinks),
                    ClientOpenedTabs = clientOpenedTabs,
                    LicenseInfo = GetLicenseInfo(),
                };
        }

        /// <summary>
        /// If a {id} is present in the text, use it were {id} corresponds to a number that refers to a localization label
        /// to look up and returns from the dictionary and inject back in the placeholder.
        /// </summary>
        /// <param name="customLinks"></param>
        /// <returns></returns>
        private List<CustomLink> ReplacePlaceholdersInCustomLinks(List<CustomLink> customLinks)
        {
            // Each link is changed in place and the same list is returned.
            foreach (CustomLink customLink in customLinks)
            {
                string linkText = customLink.Text;
                string url = customLink.Url;
                
                // Translate messages with ids
                Regex regex = new Regex("{(\\d+)}");
                Match match = regex.Match(linkText);
                if (match.Success)
                {
                    string textIdString = match.Groups[1].Value;
                    int textId;
                    // A digit run too large for an int, such as eleven digits, fails to parse and
                    // leaves the text unchanged.
                    if (int.TryParse(textIdString, out textId))
                    {
                        customLink.Text = Localizer.GetLabelLocalized(textId, linkText);
                    }
                }

                // Translate url
                if (String.Compare(url, OnlineHelpPlaceHolder, true) == 0)
                {
                    customLink.Url = GetOnlineHelpUrl(false);
                }
            }

            return customLinks;
        }

        /// <summary>
        /// Gets a cache instance without client credentials and raises the refresh flag for change
        /// management policy entities.
        /// </summary>
        private void RefreshEntityCache()
        {
            using (Cache cache = CacheFactory.GetInstance(null))
            {
                cache.SetRefreshCacheFlag(CachedEntityType.ChangeManagementPolicyEntityType, true);
            }
        }

        /// <summary>
        /// Resets the client cache checksums of the Administration, HelpDesk, Inventory,
        /// SystemNotification and ServiceManagement configurations, then reads the switches the
        /// client needs.
        /// </summary>
        private object GetConfigurationOptions()
        {
            // let's make sure we're not sending a stale configuration
            using (Core.Configuration.Configuration service = ConfigurationFactory.GetInstance())
            {
                service.ResetClientCacheChecksum(ConfigurationLocatorFactory.GetRampConfigurationLocator(typeof(Business.Administration.Administration).Namespace));
                service.ResetClientCacheChecksum(ConfigurationLocatorFactory.GetRampConfigurationLocator(typeof(Business.HelpDesk.HelpDesk).Namespace));
                service.ResetClientCacheChecksum(ConfigurationLocatorFactory.GetRampConfigurationLocator(typeof(Business.Inventory.Inventory).Namespace));
                service.ResetClientCacheChecksum(ConfigurationLocatorFactory.GetRampConfigurationLocator(typeof(Core.SystemNotification.SystemNotification).Namespace));

                // The ServiceManagement locator also needs the host, so a service instance is
                // opened only to read its Host.
                using (ServiceManagement serviceManagement = ServiceManagementFactory.GetInstance(ClientCredentials))
                {
                    service.ResetClientCacheChecksum(ConfigurationLocatorFactory.GetRampConfigurationLocator(typeof(ServiceManagement).Namespace,
                                                                                                             serviceManagement.Host));
                }
            }

            // A null IsEnabled on the work order monitor schedule is reported as false through
            // GetValueOrDefault.
            MonitorScheduleConfiguration workOrderMonitorConfiguration = new MonitorScheduleConfiguration(ServicesNames.WorkOrderMonitor);
            return new
                {
                    JournalingEnabled = Business.HelpDesk.HelpDesk.ConfigurationManager.NotesConfiguration.JournalingEnabled,
                    NotesSortDirection = Business.HelpDesk.HelpDesk.ConfigurationManager.NotesConfiguration.NotesSort,
                    AllowExternalPurchaseOrderNumbers = Business.Inventory.Inventory.ConfigurationManager.General.AllowExternalPONumbers,
                    EcmIsEnabled = Business.HelpDesk.HelpDesk.ConfigurationManager.EcmConfiguration.IsEnabled,
                    EmailValidationIsEnabled = Business.Administration.Administration.ConfigurationManager.EmailAddressValidationConfiguration.IsEnabled,
                    EmailValidationPattern = Business.Administration.Administration.ConfigurationManager.EmailAddressValidationConfiguration.ValidationPattern,
                    OutgoingMailServerIsEnabled = !String.IsNullOrWhiteSpace(Business.Administration.Administration.ConfigurationManager.SmtpConfiguration.HostName),
                    WorkOrderMonitorIsEnabled = workOrderMonitorConfiguration.IsEnabled.GetValueOrDefault(),
                };
        }

        /// <summary>
        /// Reads the mobile configuration once per property, so both values come from separate
        /// GetMobileConfiguration calls.
        /// </summary>
        private object GetAnnouncementNotificationConfiguration()
        {
            return new
            {
                Count = GetMobileConfiguration(false).AnnouncementNotificationCount,
                Interval = GetMobileConfiguration(false).AnnouncementNotificationInterval,
            };
        }

        /// <summary>
        /// Loads the preferences stored under the technician id. Stored preferences are validated;
        /// when none exist, the defaults are returned without validation.
        /// </summary>
        private WebUserPreferences ReadUserPreferences()
        {
            WebUserPreferences userPreferences = UserPreferencesManager.Get<WebUserPreferences>(TechnicianInfo.Id);
            if (userPreferences == null)
            {
                userPreferences = WebUserPreferences.GetDefaultInstance();
            }
            else
            {
                userPreferences.Validate();
            }
            return userPreferences;
        }

        /// <summary>
        /// Checks Execute permission for each of the twenty listed operations and returns the
        /// permitted ones as "Domain.Name" strings.
        /// </summary>
        private string[] GetAuthorizedOperationNames()
        {
            List<SecurableOperation> requestedOperations = new List<SecurableOperation>
                                                {
                                                    HelpDeskSecurableOperations.ViewWorkOrder,
                                                    HelpDeskSecurableOperations.AddWorkOrder,
                                                    HelpDeskSecurableOperations.ModifyWorkOrder,
                                                    HelpDeskSecurableOperations.DeleteWorkOrder,
                                                    InventorySecurableOperations.ViewAsset,
                                                    InventorySecurableOperations.AddAsset,
                                                    InventorySecurableOperations.EditAsset,
                                                    InventorySecurableOperations.DeleteAsset,
                                                    InventorySecurableOperations.Audit,
                                                    ChangeManagementSecurableOperations.ReassignDecisionReviewer,
                                                    PurchasingSecurableOperations.ViewPurchaseOrder,
                                                    PurchasingSecurableOperations.AddPurchaseOrder,
                                                    PurchasingSecurableOperations.ModifyPurchaseOrder,
                                                    PurchasingSecurableOperations.DeletePurchaseOrder,
                                                    SoftwareLicensingSecurableOperations.ModifyTitle,
                                                    LibrarySecurableOperations.View,
                                                    LibrarySecurableOperations.Add,
                                                    LibrarySecurableOperations.Modify,
                                                    LibrarySecurableOperations.Delete,
                                                    ChangeManagementSecurableOperations.ViewRequestForChange,
                                                };

            // ToArray runs the deferred query while the Security instance is still open, since
            // each IsAuthorized call happens during enumeration.
            using (Security service = SecurityFactory.GetInstance())
            {
                IEnumerable<string> authorizedOperationNames = from SecurableOperation operation
                                                                   in requestedOperations
                                                               where service.IsAuthorized(ClientCredentials,
                                                                                          operation,
                                                                                          SecurableOperationPermission.Execute)
                                                               select string.Format("{0}.{1}",
                                                                                    operation.Domain,
                                                                                    operation.Name);

                // The resulting array will be send back to the client
                return authorizedOperationNames.ToArray();
            }
        }

        /// <summary>
        /// Filters the nine listed license items down to those the current license covers and
        /// returns their names.
        /// </summary>
        private IEnumerable<string> GetLicensedItemNames()
        {
            List<LicenseItemName> requestedItems = new List<LicenseItemName>
                                                       {
                                                           LicenseItemName.TieredWorkOrders,
                                                           LicenseItemName.Journal,
                                                           LicenseItemName.Attachments,
                                                           LicenseItemName.ChangeManagement,
                                                           LicenseItemName.ScheduleAudits,
                                                           LicenseItemName.KnowledgeBaseForTechnicians,
                                                           LicenseItemName.KnowledgeBaseSubscription,
                                                           LicenseItemName.SoftwareLicenseManagement,
                                                           LicenseItemName.TrackItOnlineDemo
                                                       };

            // Return the list of licensed items
            using (Licensing licensing = LicensingFactory.GetInstance(ClientCredentials))
            {
                License license = licensing.GetLicense();
                return from LicenseItemName licenseItemName
                           in requestedItems
                       where license.IsItemLicensed(licenseItemName)
                       select licenseItemName.Name;
            }
        }

        /// <summary>
        /// Opens a Security instance per call. GetEnvironment calls this both directly and through
        /// GetSurveyUrl, so the check runs once each time.
        /// </summary>
        private bool IsAdministrator()
        {
            using (Security service = SecurityFactory.GetInstance())
            {
                return service.IsAdministrator(ClientCredentials);
            }
        }

        /// <summary>
        /// Describes currency formatting of the system culture for the client, with patterns
        /// expressed as strings holding {0} for the amount.
        /// </summary>
        private object GetSystemCultureInfo()
        {
            CultureInfo systemCulture = GetSystemCulture();
            NumberFormatInfo numberFormat = systemCulture.NumberFormat;

            // return anonymous object that will be serialized to Json in the action method
            return new
                {
                    currencySymbol = numberFormat.CurrencySymbol,
                    decimalDigits = numberFormat.CurrencyDecimalDigits,
                    decimalSeparator = numberFormat.CurrencyDecimalSeparator,
                    groupSeparator = numberFormat.CurrencyGroupSeparator,
                    positivePattern = GetPositiveCurrencyPatternString(systemCulture),
                    negativePattern = GetNegativeCurrencyPatternString(systemCulture),
                    groupCount = numberFormat.CurrencyGroupSizes.Length == 0 ? 0 : numberFormat.CurrencyGroupSizes[0],
                };
        }

        /// <summary>
        /// Maps CurrencyPositivePattern 0 to 3 onto templates where "$" stands for the symbol and
        /// {0} for the amount; any other value falls back to pattern 0. Pattern 3 with "€" yields
        /// "{0} €".
        /// </summary>
        private static string GetPositiveCurrencyPatternString(CultureInfo cultureInfo)
        {
            string result = string.Empty;
            switch (cultureInfo.NumberFormat.CurrencyPositivePattern)
            {
                case 0: result = "${0}";
                    break;
                case 1: result = "{0}$";
                    break;
                case 2: result = "$ {0}";
                    break;
                case 3: result = "{0} $";
                    break;
                default: result = "${0}";
                    break;
            }
            return result.Replace("$", cultureInfo.NumberFormat.CurrencySymbol);
        }

        /// <summary>
        /// Maps CurrencyNegativePattern 0 to 15 onto templates, falling back to the parenthesized
        /// pattern 0 for other values. Pattern 8 with "€" yields "-{0} €", and pattern 0 with "$"
        /// yields "({0})" wrapped around the symbol, as "(${0})".
        /// </summary>
        private static string GetNegativeCurrencyPatternString(CultureInfo cultureInfo)
        {
            string result = string.Empty;
            switch (cultureInfo.NumberFormat.CurrencyNegativePattern)
            {
                case 0: result = "(${0})";
                    break;
                case 1: result = "-${0}";
                    break;
                case 2: result = "$-{0}";
                    break;
                case 3: result = "${0}-";
                    break;
                case 4: result = "({0}$)";
                    break;
                case 5: result = "-{0}$";
                    break;
                case 6: result = "{0}-$";
                    break;
                case 7: result = "{0}$-";
                    break;
                case 8: result = "-{0} $";
                    break;
                case 9: result = "-$ {0}";
                    break;
                case 10: result = "{0} $-";
                    break;
                case 11: result = "$ {0}-";
                    break;
                case 12: result = "$ -{0}";
                    break;
                case 13: result = "{0}- $";
                    break;
                case 14: result = "($ {0})";
                    break;
                case 15: result = "({0} $)";
                    break;
                default: result = "(${0})";
                    break;
            }
            return result.Replace("$", cultureInfo.NumberFormat.CurrencySymbol);
        }

        /// <summary>
        /// The name comes from the session, while the separator and patterns come from
        /// GetUserCulture. Date and time patterns are converted to PHP-style letters for the
        /// client.
        /// </summary>
        private object GetUserCultureInfo()
        {
            CultureInfo userCulture = GetUserCulture();
            return new
            {
                Name = ClientSession.UserCultureName,
                DecimalSeparator = userCulture.NumberFormat.NumberDecimalSeparator,
                ShortDateFormat = ConvertNetToPHP(userCulture.DateTimeFormat.ShortDatePattern),
                LongDateFormat = ConvertNetToPHP(userCulture.DateTimeFormat.LongDatePattern),
                ShortTimeFormat = ConvertNetToPHP(userCulture.DateTimeFormat.ShortTimePattern),
                LongTimeFormat = ConvertNetToPHP(userCulture.DateTimeFormat.LongTimePattern),
            };
        }

        /// <summary>
        /// Converts a .NET custom date/time pattern to PHP date letters. "dd.MM.yyyy" becomes
        /// "d.m.Y", "h:mm tt" becomes "g:i A", and a null or empty pattern yields an empty string.
        /// </summary>
        private static string ConvertNetToPHP(string netFormat)
        {
            string result = string.Empty;

            if (!string.IsNullOrEmpty(netFormat))
            {
                StringBuilder phpFormat = new StringBuilder();
                string curCh = "";
                bool insideQuote = false;

                // Tokens are runs of up to four d, M or y, or up to two h, H, m, s or t; any other
                // character is a token by itself. A longer run splits, so "ddddd" reads as "dddd"
                // then "d".
                for (Match curFormat = Regex.Match(netFormat, @"(d{1,4}|M{1,4}|y{1,4}|h{1,2}|H{1,2}|m{1,2}|s{1,2}|t{1,2})|."); curFormat.Success; curFormat = curFormat.NextMatch())
                {
                    curCh = curFormat.Value;
                    // Inside single quotes, every character of every token is escaped with a
                    // backslash so the client prints it literally. "d 'de' MMMM" becomes "j \d\e
                    // F".
                    if (insideQuote)
                    {
                        // A closing quote only ends the literal and adds nothing; an unclosed
                        // quote leaves the rest of the pattern escaped.
                        if (curCh == @"'")
                        {
                            insideQuote = false;
                        }
                        else
                        {
                            foreach (char c in curCh)
                            {
                                phpFormat.Append(@"\");
                                phpFormat.Append(c);
                            }
                        }
                    }
                    else
                    {
                        switch (curCh)
                        {
                            case "d":
                                phpFormat.Append("j");
                                break;
                            case "dd":
                                phpFormat.Append("d");
                                break;
                            case "ddd":
                                phpFormat.Append("D");
                                break;
                            case "dddd":
                                phpFormat.Append("l");
                                break;
                            case "M":
                                phpFormat.Append("n");
                                break;
                            case "MM":
                                phpFormat.Append("m");
                                break;
                            case "MMM":
                                phpFormat.Append("M");
                                break;
                            case "MMMM":
                                phpFormat.Append("F");
                                break;
                            // One- and two-letter years both map to the two-digit "y", and three-
                            // and four-letter years to the four-digit "Y".
                            case "y":
                            case "yy":
                                phpFormat.Append("y");
                                break;
                            case "yyy":
                            case "yyyy":
                                phpFormat.Append("Y");
                                break;
                            case "h":
                                phpFormat.Append("g");
                                break;
                            case "hh":
                                phpFormat.Append("h");
                                break;
                            case "H":
                                phpFormat.Append("G");
                                break;
                            case "HH":
                                phpFormat.Append("H");
                                break;
                            // Both minute forms map to "i" and both second forms to "s", so
                            // single-digit minutes and seconds come out zero-padded.
                            case "m":
                            case "mm":
                                phpFormat.Append("i");
                                break;
                            case "s":
                            case "ss":
                                phpFormat.Append("s");
                                break;
                            // Both designator forms map to "A", so "t" yields the full AM/PM text
                            // rather than one letter.
                            case "t":
                            case "tt":
                                phpFormat.Append("A");
                                break;
                            case "'":
                                insideQuote = true;
                                break;
                            default:
                                phpFormat.Append(curCh);
                                break;
                        }
                    }
                }
                result = phpFormat.ToString();
            }
            return result;
        }

        /// <summary>
        /// Returns null for non-administrators, and also when the survey handler, built from the
        /// principal's technician preferences, says no prompt is due.
        /// </summary>
        private string GetSurveyUrl()
        {
            string surveyUrl = null;
            if (IsAdministrator())
            {
                TechnicianPreferencesConfiguration technicianPreferencesConfiguration = Business.Administration.Administration.ConfigurationManager.GetTechnicianPreferencesConfiguration(ClientSession.PrincipalName);
                SurveyHandler surveyHandler = new SurveyHandler(ClientSession.PrincipalName,
                                                                technicianPreferencesConfiguration);

                if (surveyHandler.CanPromptForSurvey())
                {
                    surveyUrl = surveyHandler.GetSurveyURL();
                }
            }

            return surveyUrl;
        }
    }
}
