/*
 * Turns one field of an asset, chosen by its field name, into a labelled print property through
 * the base CreateProperty, which applies HTML encoding and line-break tags by the defaults set
 * here. Labels come from localized label ids, and unset references print as empty values. Most
 * values are read from the asset in memory, but the software count queries the service's database
 * session. Custom fields are addressed by the prefix plus a 1-based number.
 */
using System;
using System.Linq;
using TrackIt.Application.Web.Base.Models.Report;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Inventory;

namespace TrackIt.Application.Web.Base.Controllers
{
    /// <summary>
    /// Builds the labelled properties of an asset for printing and for the mobile client, by the
    /// field names the mobile settings list.
    /// </summary>
    public class AssetService : RecordService
    {
        /// <summary>
        /// Field names that the switch in GetAssetPrintRecordProperty matches exactly, case
        /// included.
        /// </summary>
        protected const string IdentifierPropertyName = "identifier";
        protected const string NamePropertyName = "name";
        protected const string TypePropertyName = "type";
        protected const string UserPropertyName = "user";
        protected const string LocationPropertyName = "location";
        protected const string DepartmentPropertyName = "department";
        protected const string DepartmentNumberPropertyName = "departmentNumber";
        protected const string NetworkPropertyName = "network";
        protected const string StatePropertyName = "state";
        protected const string DescriptionPropertyName = "description";
        protected const string AttachmentsPropertyName = "attachments";
        protected const string HardwarePropertyName = "hardware";
        protected const string SoftwarePropertyName = "software";
        /// <summary>
        /// Prefix of the custom field names; the number after it is a 1-based position in the
        /// asset's user-defined fields.
        /// </summary>
        protected const string AssetUdfPropertyNamePrefix = "customText";

        public AssetService(TrackItController controller)
            : base(controller)
        {
            // With these set, the three-argument CreateProperty HTML-encodes the label and the
            // value and turns line breaks into <br />.
            DefaultEncodeName = true;
            DefaultEncodeValue = true;
            DefaultTagifyNewLine = true;
        }

        /// <summary>
        /// Gets one property of the asset by its field name; unknown names throw
        /// NotSupportedException. The asset user-defined fields are customText1 to customText6.
        /// </summary>
        public PrintRecordProperty GetAssetPrintRecordProperty(string name, Asset asset)
        {
            switch (name)
            {
                case IdentifierPropertyName:
                    return CreateProperty(name, FormatFieldLabel(100), asset.Identifier);
                case NamePropertyName:
                    return CreateProperty(name, FormatFieldLabel(101), asset.Name);
                case TypePropertyName:
                    // A missing type, like the other unset references below, prints as an empty
                    // value rather than throwing.
                    return CreateProperty(name, FormatFieldLabel(102), asset.Type == null ? string.Empty : asset.Type.LocalizedName);
                case UserPropertyName:
                    return CreateProperty(name, FormatFieldLabel(103), asset.User == null ? string.Empty : asset.User.FullName);
                case LocationPropertyName:
                    return CreateProperty(name, FormatFieldLabel(104), asset.Location == null ? string.Empty : asset.Location.Name);
                case DepartmentPropertyName:
                    return CreateProperty(name, FormatFieldLabel(105), asset.Department == null ? string.Empty : asset.Department.Name);
                case DepartmentNumberPropertyName:
                    return CreateProperty(name, FormatFieldLabel(106), asset.DepartmentNumber == null ? string.Empty : asset.DepartmentNumber.Number);
                case NetworkPropertyName:
                    return CreateProperty(name, FormatFieldLabel(107), asset.Network == null ? string.Empty : asset.Network.Name);
                case StatePropertyName:
                    // Retired picks label 110; any other state picks label 109.
                    return CreateProperty(name, FormatFieldLabel(108), Controller.Localizer.GetLabelLocalized(asset.State == AssetStateType.Retired ? 110 : 109));
                case DescriptionPropertyName:
                    return CreateProperty(name, FormatFieldLabel(111), asset.Description);
                case AttachmentsPropertyName:
                    // The attachment list is passed through without HTML encoding and keeps its
                    // line breaks instead of getting <br /> tags.
                    return CreateProperty(name, FormatFieldLabel(112), FormatAttachments(asset), DefaultEncodeName, false, false);
                case HardwarePropertyName:
                    // The newest audit by AuditDate; with no audits the value is an empty string.
                    var lastAudit = asset.Audits.OrderByDescending(a => a.AuditDate).FirstOrDefault();
                    return CreateProperty(name, FormatFieldLabel(113), lastAudit == null ? string.Empty : FormatDate(lastAudit.AuditDate), DefaultEncodeName, false, false);
                case SoftwarePropertyName:
                    return CreateProperty(name, FormatFieldLabel(114), GetInstalledProgramCount(asset).ToString());
                default:
                    if (name.StartsWith(AssetUdfPropertyNamePrefix, StringComparison.Ordinal))
                    {
                        int index;
                        // For example "customText3" parses to 3, which passes only when the asset
                        // has at least three such fields. A non-numeric suffix, 0, or a number
                        // past the count falls through to the throw.
                        if (int.TryParse(name.Substring(AssetUdfPropertyNamePrefix.Length), out index)
                            && index >= 1 && index <= asset.UserDefinedFields[UserDefinedFieldType.Asset].Count)
                        {
                            // For 3 the label id is 117 and the value is element 2. A value that
                            // is not a string becomes null, which CreateProperty leaves as is.
                            return CreateProperty(name, FormatFieldLabel(114 + index), asset.UserDefinedFields[UserDefinedFieldType.Asset][index - 1].Value as string);
                        }
                    }
                    throw new NotSupportedException(string.Format("Property {0} is not supported.", name));
            }
        }

        /// <summary>
        /// Creates a property with the service's default encoding for the name and line breaks.
        /// </summary>
        protected PrintRecordProperty CreateProperty(string name, string label, string value, bool encodeValue)
        {
            // Lets callers choose value encoding alone while keeping the service defaults for the
            // label and line breaks.
            return CreateProperty(name, label, value, DefaultEncodeName, encodeValue, DefaultTagifyNewLine);
        }

        /// <summary>
        /// Gets the asset's attached documents as text: their names, one a line.
        /// </summary>
        protected virtual string FormatAttachments(Asset asset)
        {
            // One attachment name per line; no attachments give an empty string.
            return string.Join(Environment.NewLine, asset.Attachments.Select(a => a.Name));
        }

        /// <summary>
        /// Gets on how many installed programs audits found the asset.
        /// </summary>
        private int GetInstalledProgramCount(Asset asset)
        {
            // The using block scopes the connection to this one count query.
            using (DatabaseSession.Connect())
            {
                // Counts installed-software records whose asset id list contains this asset;
                // records with no list are skipped.
                return DatabaseSession.Query<InstalledSoftware>().Count(p => p.AssetIds != null && p.AssetIds.Contains(asset.Id));
            }
        }
    }
}
