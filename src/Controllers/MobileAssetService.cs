/*
 * Turns installed programs, files, software titles and tracked items into records of named,
 * labeled values. Each Get...PrintRecordData method creates a record keyed by the entity's Id,
 * walks a fixed, ordered array of property names and hands each name to the matching
 * Get...PrintRecordProperty switch, which pairs a label from FormatFieldLabel with a value and
 * builds it through CreateProperty. For programs and files, the software title and installation
 * count are not read from the object; they are fetched through the inventory business layer inside
 * a freshly opened database session. Dates and attachment lists are rendered as JSON text through
 * the FormatDate and FormatAttachments overrides.
 */
using System;
using System.Linq;
using System.Web.Helpers;
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Application.Web.Base.Models;
using TrackIt.Application.Web.Base.Models.Report;
using TrackIt.Business.Inventory;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.BOM.SoftwareLicensing;
using TrackIt.Core.DataAccess;

namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    public class MobileAssetService : AssetService
    {
        /// <summary>
        /// Property names serve both as switch case labels, so they must stay compile-time
        /// constants, and as the name stored on each created property. Some are shared between
        /// entity kinds: publisher, software title and installation count each appear in more than
        /// one switch.
        /// </summary>
        protected const string ProgramNamePropertyName = "programName";
        protected const string PublisherPropertyName = "publisher";
        protected const string VersionPropertyName = "version";
        protected const string SoftwareTitlePropertyName = "softwareTitle";
        protected const string InstallationCountPropertyName = "installationCount";

        protected const string FileNamePropertyName = "fileName";
        protected const string FileSizePropertyName = "fileSize";
        protected const string FileDescriptionPropertyName = "fileDescription";
        protected const string FileVendorPropertyName = "fileVendor";
        protected const string FileVersionPropertyName = "fileVersion";
        protected const string ProductNamePropertyName = "productName";
        protected const string ProductVersionPropertyName = "productVersion";

        protected const string TitleNamePropertyName = "titleName";
        protected const string LicensesOwnedPropertyName = "licensesOwned";
        protected const string LicensesAssignedPropertyName = "licensesAssigned";
        protected const string AssetsWithoutALicensePropertyName = "assetsWithoutALicense";
        protected const string TitleStatusPropertyName = "titleStatus";

        protected const string ProductDescriptionPropertyName = "productDescription";
        protected const string ProductTypePropertyName = "productType";
        protected const string SerialNumberPropertyName = "serialNumber";
        protected const string ManufacturerPropertyName = "manufacturer";
        protected const string PartNumberPropertyName = "partNumber";
        /// <summary>
        /// The string value, not the constant's name, is what appears in a record, so renaming a
        /// constant is harmless but changing a value changes the output keys.
        /// </summary>
        protected const string InstalledUserPropertyName = "installedBy";
        protected const string InstalledDatePropertyName = "dateInstalled";
        protected const string NotePropertyName = "comments";

        protected const string PurchaseOrderNumberPropertyName = "poNumber";
        protected const string PurchaseDatePropertyName = "datePurchased";
        protected const string PurchaseVendorPropertyName = "vendor";
        protected const string PurchasePricePropertyName = "price";

        protected const string LeaseReferenceNumberPropertyName = "leaseNumber";
        protected const string LeaseExpirationDatePropertyName = "leaseExpirationDate";
        protected const string LeaseVendorPropertyName = "leaseVendor";
        protected const string LeasePricePropertyName = "leasePrice";

        protected const string MaintenanceExpirationDatePropertyName = "maintenanceExpirationDate";
        protected const string MaintenanceVendorPropertyName = "maintenanceVendor";
        protected const string MaintenanceReferenceNumberPropertyName = "referenceNumber";
        protected const string MaintenancePricePropertyName = "maintenanceCost";

        protected const string WarrantyExpirationDatePropertyName = "warrantyExpirationDate";

        /// <summary>
        /// The trailing 1 or 2 in a value selects element 0 or 1 of that type's user-defined field
        /// collection; numeric and integer fields only ever read element 0.
        /// </summary>
        protected const string UdfNumericPropertyName = "customDecimal1";
        protected const string UdfDate1PropertyName = "customDate1";
        protected const string UdfText1PropertyName = "customText1";
        protected const string UdfIntPropertyName = "customInteger1";
        protected const string UdfDate2PropertyName = "customDate2";
        protected const string UdfText2PropertyName = "customText2";

        /// <summary>
        /// Switches off the base class's default name encoding, value encoding and newline tagging
        /// before any property is built by this instance.
        /// </summary>
        public MobileAssetService(TrackItController controller)
            : base(controller)
        {
            DefaultEncodeName = false;
            DefaultEncodeValue = false;
            DefaultTagifyNewLine = false;
        }

        /// <summary>
        /// The record is keyed by program.Id and holds five properties in the array's order. Every
        /// name in the array has a case in GetProgramPrintRecordProperty, so the
        /// NotSupportedException branch cannot be reached from here. The title and count entries
        /// each open their own database session, so one record costs two lookups.
        /// </summary>
        public PrintRecordData GetProgramPrintRecordData(InstalledSoftware program)
        {
            var record = new PrintRecordData(program.Id);

            foreach (var propertyName in new[] { ProgramNamePropertyName, PublisherPropertyName, VersionPropertyName, SoftwareTitlePropertyName, InstallationCountPropertyName })
            {
                record.Add(GetProgramPrintRecordProperty(propertyName, program));
            }

            return record;
        }

        public PrintRecordProperty GetProgramPrintRecordProperty(string name, InstalledSoftware program)
        {
            // Any name outside the five handled cases throws NotSupportedException rather than
            // producing an empty property.
            switch (name)
            {
                case ProgramNamePropertyName:
                    // The program-name property takes its value from program.SoftwareTitle, while
                    // the separate software-title property is looked up in the database.
                    return CreateProperty(name, FormatFieldLabel(200), program.SoftwareTitle);
                case PublisherPropertyName:
                    return CreateProperty(name, FormatFieldLabel(199), program.Publisher);
                case VersionPropertyName:
                    return CreateProperty(name, FormatFieldLabel(201), program.Version);
                case SoftwareTitlePropertyName:
                    string softwareTitle = GetSoftwareTitleName(program);
                    return CreateProperty(name, FormatFieldLabel(202), softwareTitle);
                case InstallationCountPropertyName:
                    // A program the inventory cannot count yields 0 rather than an error; see
                    // GetInstallationCount.
                    int usedCount = GetInstallationCount(program);
                    return CreateProperty(name, FormatFieldLabel(203), usedCount.ToString());
                default:
                    throw new NotSupportedException(string.Format("Property {0} is not supported.", name));
            }
        }

        /// <summary>
        /// Same pattern as the program record, with nine properties; the last two again trigger one
        /// database lookup each.
        /// </summary>
        public PrintRecordData GetFilePrintRecordData(File file)
        {
            var record = new PrintRecordData(file.Id);

            foreach (var propertyName in new[] { FileNamePropertyName, FileSizePropertyName, FileDescriptionPropertyName, FileVendorPropertyName, FileVersionPropertyName, ProductNamePropertyName, ProductVersionPropertyName, SoftwareTitlePropertyName, InstallationCountPropertyName })
            {
                record.Add(GetFilePrintRecordProperty(propertyName, file));
            }

            return record;
        }

        public PrintRecordProperty GetFilePrintRecordProperty(string name, File file)
        {
            // Only the nine names listed in GetFilePrintRecordData are handled; any other name
            // throws NotSupportedException.
            switch (name)
            {
                case FileNamePropertyName:
                    return CreateProperty(name, FormatFieldLabel(164), file.Name);
                case FileSizePropertyName:
                    return CreateProperty(name, FormatFieldLabel(165), file.Size.ToString());
                case FileDescriptionPropertyName:
                    return CreateProperty(name, FormatFieldLabel(166), file.Description);
                case FileVendorPropertyName:
                    return CreateProperty(name, FormatFieldLabel(167), file.Vendor);
                case FileVersionPropertyName:
                    return CreateProperty(name, FormatFieldLabel(168), file.Version);
                case ProductNamePropertyName:
                    return CreateProperty(name, FormatFieldLabel(169), file.ProductName);
                case ProductVersionPropertyName:
                    return CreateProperty(name, FormatFieldLabel(170), file.ProductVersion);
                case SoftwareTitlePropertyName:
                    string softwareTitle = GetSoftwareTitleName(file);
                    return CreateProperty(name, FormatFieldLabel(171), softwareTitle);
                case InstallationCountPropertyName:
                    int usedCount = GetInstallationCount(file);
                    return CreateProperty(name, FormatFieldLabel(172), usedCount.ToString());
                default:
                    throw new NotSupportedException(string.Format("Property {0} is not supported.", name));
            }
        }

        /// <summary>
        /// Six title properties in fixed order, each resolved by GetTitlePrintRecordProperty, which
        /// has a case for every name listed here.
        /// </summary>
        public PrintRecordData GetTitlePrintRecordData(SoftwareTitle title)
        {
            var record = new PrintRecordData(title.Id);

            foreach (var propertyName in new[] { TitleNamePropertyName, PublisherPropertyName, LicensesOwnedPropertyName, LicensesAssignedPropertyName, AssetsWithoutALicensePropertyName, TitleStatusPropertyName })
            {
                record.Add(GetTitlePrintRecordProperty(propertyName, title));
            }

            return record;
        }

        /// <summary>
        /// ProductInfo, PurchaseInfo, LeaseInfo, MaintenanceContractInfo and UserDefinedFields are
        /// dereferenced without a check, so callers must supply an item whose sub-objects are
        /// populated. Only the user and vendor references are tested for null.
        /// </summary>
        public PrintRecordProperty GetTrackedItemPrintRecordProperty(string name, Item trackedItem)
        {
            switch (name)
            {
                case ProductDescriptionPropertyName:
                    return this.CreateProperty(name, FormatFieldLabel(215), trackedItem.ProductInfo.Product);
                case SerialNumberPropertyName:
                    return this.CreateProperty(name, FormatFieldLabel(217), trackedItem.SerialNumber);
                case ManufacturerPropertyName:
                    return this.CreateProperty(name, FormatFieldLabel(222), trackedItem.ProductInfo.Manufacturer);
                case PartNumberPropertyName:
                    return this.CreateProperty(name, FormatFieldLabel(223), trackedItem.ProductInfo.PartNumber);
                case InstalledUserPropertyName:
                    // A missing installed user becomes an empty string, so the property is still
                    // emitted.
                    string installedBy = trackedItem.InstalledUser == null ? string.Empty : trackedItem.InstalledUser.Name;
                    return this.CreateProperty(name, FormatFieldLabel(224), installedBy);
                case InstalledDatePropertyName:
                    // Dates pass encodeValue: false because FormatDate already returns JSON text.
                    return CreateProperty(name, label: FormatFieldLabel(225), value: FormatDate(trackedItem.InstalledDate), encodeValue: false);
                case NotePropertyName:
                    return CreateProperty(name, FormatFieldLabel(226), trackedItem.Note);
                case ProductTypePropertyName:
                    return CreateProperty(name, FormatFieldLabel(216), trackedItem.ProductInfo.ProductType);
                case PurchaseOrderNumberPropertyName:
                    return CreateProperty(name, FormatFieldLabel(227), trackedItem.PurchaseInfo.PurchaseOrderNumber);
                case PurchaseDatePropertyName:
                    return CreateProperty(name, FormatFieldLabel(228), FormatDate(trackedItem.PurchaseInfo.Date), encodeValue: false);
                case PurchaseVendorPropertyName:
                    string purchaseVendor = trackedItem.PurchaseVendor == null ? string.Empty : trackedItem.PurchaseVendor.Name;
                    return this.CreateProperty(name, FormatFieldLabel(229), purchaseVendor);
                case PurchasePricePropertyName:
                    return this.CreateProperty(name, FormatFieldLabel(230), trackedItem.PurchaseInfo.Price.ToString());
                case LeaseReferenceNumberPropertyName:
                    return this.CreateProperty(name, FormatFieldLabel(231), trackedItem.LeaseInfo.ReferenceNumber);
                case LeaseExpirationDatePropertyName:
                    return CreateProperty(name, FormatFieldLabel(232), FormatDate(trackedItem.LeaseInfo.ExpirationDate), encodeValue: false);
                case LeaseVendorPropertyName:
                    string leaseVendor = trackedItem.LeaseVendor == null ? string.Empty : trackedItem.LeaseVendor.Name;
                    return this.CreateProperty(name, FormatFieldLabel(233), leaseVendor);
                case LeasePricePropertyName:
                    return this.CreateProperty(name, FormatFieldLabel(234), trackedItem.LeaseInfo.Price.ToString());
                case MaintenanceExpirationDatePropertyName:
                    return CreateProperty(name, FormatFieldLabel(235), FormatDate(trackedItem.MaintenanceContractInfo.ExpirationDate), encodeValue: false);
                case MaintenanceVendorPropertyName:
                    // Unlike the purchase and lease vendors, the maintenance vendor is reached
                    // through MaintenanceContractInfo, which itself must be non-null.
                    string maintenanceVendor = trackedItem.MaintenanceContractInfo.Vendor == null ? string.Empty : trackedItem.MaintenanceContractInfo.Vendor.Name;
                    return this.CreateProperty(name, FormatFieldLabel(236), maintenanceVendor);
                case MaintenanceReferenceNumberPropertyName:
                    return this.CreateProperty(name, FormatFieldLabel(237), trackedItem.MaintenanceContractInfo.ReferenceNumber);
                case MaintenancePricePropertyName:
                    return this.CreateProperty(name, FormatFieldLabel(238), trackedItem.MaintenanceContractInfo.Price.ToString());
                case WarrantyExpirationDatePropertyName:
                    return CreateProperty(name, FormatFieldLabel(239), FormatDate(trackedItem.WarrantyExpirationDate), encodeValue: false);

                case UdfNumericPropertyName:
                    // The entry for the field type is cast to BOMCollection<MappedFieldHelper> and
                    // element 0's Value is read. Convert.ToString returns an empty string for a
                    // null value, so an unset numeric field prints as empty, not as "null".
                    return this.CreateProperty(name, FormatFieldLabel(240), Convert.ToString(((BOMCollection<MappedFieldHelper>)(trackedItem.UserDefinedFields[UserDefinedFieldType.Numeric]))[0].Value));
                case UdfDate1PropertyName:
                    // The `as DateTime?` cast yields null when the stored value is not a DateTime;
                    // FormatDate then encodes null as JSON rather than throwing.
                    return CreateProperty(name, FormatFieldLabel(241), FormatDate(((BOMCollection<MappedFieldHelper>)(trackedItem.UserDefinedFields[UserDefinedFieldType.Date]))[0].Value as DateTime?), encodeValue: false);
                case UdfText1PropertyName:
                    // A non-string value becomes null through `as String` instead of causing an
                    // invalid cast.
                    return this.CreateProperty(name, FormatFieldLabel(242), ((BOMCollection<MappedFieldHelper>)(trackedItem.UserDefinedFields[UserDefinedFieldType.Text]))[0].Value as String);
                case UdfIntPropertyName:
                    return this.CreateProperty(name, FormatFieldLabel(243), Convert.ToString(((BOMCollection<MappedFieldHelper>)(trackedItem.UserDefinedFields[UserDefinedFieldType.Integer]))[0].Value));
                case UdfDate2PropertyName:
                    // Index 1 needs at least two Date entries in the user-defined field
                    // collection; the same holds for the second text field below.
                    return CreateProperty(name, FormatFieldLabel(244), FormatDate(((BOMCollection<MappedFieldHelper>)(trackedItem.UserDefinedFields[UserDefinedFieldType.Date]))[1].Value as DateTime?), encodeValue: false);
                case UdfText2PropertyName:
                    return this.CreateProperty(name, FormatFieldLabel(245), ((BOMCollection<MappedFieldHelper>)(trackedItem.UserDefinedFields[UserDefinedFieldType.Text]))[1].Value as String);
                default:
                    throw new NotSupportedException(string.Format("Property {0} is not supported.", name));
            }
        }

        /// <summary>
        /// The array sets the output order, which differs from the switch order; for example,
        /// product type comes second here. All 27 names have cases, so a change to this list must
        /// be matched in the switch or the loop will throw.
        /// </summary>
        public PrintRecordData GetTrackedItemPrintRecordData(Item trackedItem)
        {
            var record = new PrintRecordData(trackedItem.Id);

            foreach (var propertyName in new[] { ProductDescriptionPropertyName, ProductTypePropertyName, SerialNumberPropertyName, ManufacturerPropertyName, PartNumberPropertyName, InstalledUserPropertyName, InstalledDatePropertyName, NotePropertyName, PurchaseOrderNumberPropertyName, PurchaseDatePropertyName, PurchaseVendorPropertyName, PurchasePricePropertyName, LeaseReferenceNumberPropertyName, LeaseExpirationDatePropertyName, LeaseVendorPropertyName, LeasePricePropertyName, MaintenanceExpirationDatePropertyName, MaintenanceVendorPropertyName, MaintenanceReferenceNumberPropertyName, MaintenancePricePropertyName, WarrantyExpirationDatePropertyName, UdfNumericPropertyName, UdfDate1PropertyName, UdfText1PropertyName, UdfIntPropertyName, UdfDate2PropertyName, UdfText2PropertyName })
            {
                record.Add(GetTrackedItemPrintRecordProperty(propertyName, trackedItem));
            }

            return record;
        }

        /// <summary>
        /// title.Publisher is dereferenced directly, so a title without a publisher cannot be
        /// turned into a record.
        /// </summary>
        public PrintRecordProperty GetTitlePrintRecordProperty(string name, SoftwareTitle title)
        {
            switch (name)
            {
                case TitleNamePropertyName:
                    return CreateProperty(name, FormatFieldLabel(2061), title.Name);
                case PublisherPropertyName:
                    return CreateProperty(name, FormatFieldLabel(2062), title.Publisher.Name);
                case LicensesOwnedPropertyName:
                    return CreateProperty(name, FormatFieldLabel(2063), title.LicenseOwned.ToString());
                case LicensesAssignedPropertyName:
                    return CreateProperty(name, FormatFieldLabel(2064), title.LicenseUsed.ToString());
                case AssetsWithoutALicensePropertyName:
                    return CreateProperty(name, FormatFieldLabel(2065), title.AssetsWithoutLicenseCount.ToString());
                case TitleStatusPropertyName:
                    // The status value is one of two localized labels chosen by IsRetired: 2355
                    // when retired, 2354 otherwise.
                    return CreateProperty(name, FormatFieldLabel(2066), title.IsRetired ? Controller.Localizer.GetLabelLocalized(2355) : Controller.Localizer.GetLabelLocalized(2354));
                default:
                    throw new NotSupportedException(string.Format("Property {0} is not supported.", name));
            }
        }

        /// <summary>
        /// Opens a database session and an inventory instance for the current client credentials,
        /// both disposed before returning. If several titles match the program, only the first
        /// one's name is used; with none, the result is an empty string.
        /// </summary>
        private string GetSoftwareTitleName(InstalledSoftware program)
        {
            string softwareTitle;
            using (var session = DatabaseSession.Connect())
            {
                using (var inventory = InventoryFactory.GetInstance(ClientCredentials))
                {
                    // The lookup receives the DatabaseSession member, not the local session
                    // variable.
                    var titles = inventory.FindTitlesForProgram(DatabaseSession, program.Id);
                    softwareTitle = titles.Count > 0 ? titles[0].Name : string.Empty;
                }
            }

            return softwareTitle;
        }

        /// <summary>
        /// Mirrors the program overload but matches titles by file Id; zero matches again produce
        /// an empty string.
        /// </summary>
        private string GetSoftwareTitleName(File file)
        {
            string softwareTitle;
            using (var session = DatabaseSession.Connect())
            {
                using (var inventory = InventoryFactory.GetInstance(ClientCredentials))
                {
                    var titles = inventory.FindTitlesForFile(DatabaseSession, file.Id);
                    softwareTitle = titles.Count > 0 ? titles[0].Name : string.Empty;
                }
            }

            return softwareTitle;
        }

        /// <summary>
        /// Reads UsedCount from the inventory's installed-software count for the program. An
        /// ObjectNotFoundException is absorbed and treated as no installations, so a program
        /// without a count record yields 0. Other exceptions propagate to the caller.
        /// </summary>
        private int GetInstallationCount(InstalledSoftware program)
        {
            int usedCount = 0;
            using (var session = DatabaseSession.Connect())
            {
                using (var inventory = InventoryFactory.GetInstance(ClientCredentials))
                {
                    try
                    {
                        usedCount = inventory.GetInstalledSoftwareCount(DatabaseSession, program.Id).UsedCount;
                    }
                    catch (ObjectNotFoundException)
                    {
                        // Resetting to 0 keeps the result at zero even though the variable already
                        // starts at 0.
                        usedCount = 0;
                    }
                }
            }

            return usedCount;
        }

        /// <summary>
        /// Same as the program overload but uses the installed-file count; a missing count record
        /// again yields 0 instead of an exception.
        /// </summary>
        private int GetInstallationCount(File file)
        {
            int usedCount = 0;
            using (var session = DatabaseSession.Connect())
            {
                using (var inventory = InventoryFactory.GetInstance(ClientCredentials))
                {
                    try
                    {
                        usedCount = inventory.GetInstalledFileCount(DatabaseSession, file.Id).UsedCount;
                    }
                    catch (ObjectNotFoundException)
                    {
                        usedCount = 0;
                    }
                }
            }

            return usedCount;
        }

        /// <summary>
        /// Returns JSON text produced by System.Web.Helpers.Json instead of a localized display
        /// string. A null date encodes as the JSON literal null. Callers therefore pass
        /// encodeValue: false so the JSON is not encoded a second time.
        /// </summary>
        protected override string FormatDate(DateTime? dateTime)
        {
            return Json.Encode(dateTime);
        }

        /// <summary>
        /// An asset with no attachments yields an empty string, not an empty JSON array. Otherwise
        /// each attachment becomes an AttachmentDTO tagged BaseAttachmentType.Formal, carrying its
        /// name, size, creator, creation date, last modifier and last modified date. The DTOs are
        /// encoded as one JSON array, and asset.Attachments must be non-null for the count check.
        /// </summary>
        protected override string FormatAttachments(Asset asset)
        {
            string attachments = string.Empty;

            if (asset.Attachments.Count > 0)
            {
                // ToArray materializes the projection before encoding, so the JSON holds one
                // element per attachment in collection order.
                attachments = Json.Encode(asset.Attachments.Select(attachment => new AttachmentDTO(BaseAttachmentType.Formal, attachment.Name, attachment.Size, attachment.CreatedBy, attachment.CreationDate, attachment.LastModifiedBy, attachment.LastModifiedDate)).ToArray());
            }

            return attachments;
        }
    }
}
