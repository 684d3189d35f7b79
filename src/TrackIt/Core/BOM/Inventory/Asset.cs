using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.FileAttachment;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// A piece of equipment the program keeps track of: what it is, who uses it and where, its
    /// tracked items, audits and attached files.
    /// </summary>
    [Serializable]
    public class Asset : LockableBOMObject
    {
        /// <summary>The system asset type of computers.</summary>
        public const int ComputerSystemAssetTypeId = 2;

        /// <summary>The number of asset user-defined text fields.</summary>
        public const int UserDefinedFieldCount = 6;

        private Dictionary<string, object> _editSnapshot;

        public Asset()
        {
            UserDefinedFields = new UserDefinedFieldCollection(
                new KeyValuePair<UserDefinedFieldType, int>(UserDefinedFieldType.Asset, UserDefinedFieldCount));
            Audits = new AuditCollection();
            Items = new ItemCollection();
            Attachments = new AttachmentCollection();
            FileAttachments = new FileAttachmentCollection();
            State = AssetStateType.Active;
        }

        public string Identifier { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public AssetTypeInfo Type { get; set; }

        public User User { get; set; }

        public LocationInfo Location { get; set; }

        public DepartmentInfo Department { get; set; }

        public DepartmentNumberInfo DepartmentNumber { get; set; }

        public NetworkInfo Network { get; set; }

        public string ModemNumber { get; set; }

        public string ModemExtension { get; set; }

        public string CompanyAssetUniqueId { get; set; }

        public DateTime? CompanyAssetUniqueIdScanDate { get; set; }

        public bool IsScheduledAuditEligible { get; set; }

        public AssetStateType State { get; set; }

        public DateTime? StateDate { get; set; }

        public string StateSetBy { get; set; }

        public UserDefinedFieldCollection UserDefinedFields { get; set; }

        /// <summary>
        /// Gets the audits of the asset, newest first.
        /// </summary>
        public AuditCollection Audits { get; set; }

        /// <summary>
        /// Gets the tracked items of the asset; they are stored as records of their own and
        /// loaded with the asset.
        /// </summary>
        [JsonIgnore]
        public ItemCollection Items { get; set; }

        /// <summary>
        /// Gets the documents attached to the asset.
        /// </summary>
        public AttachmentCollection Attachments { get; set; }

        /// <summary>
        /// Gets the files kept with the asset; the first one is its graphic.
        /// </summary>
        public FileAttachmentCollection FileAttachments { get; set; }

        /// <summary>
        /// Gets whether the asset's system type is the computer type.
        /// </summary>
        [JsonIgnore]
        public bool IsComputer
        {
            get { return Type != null && Type.SystemAssetTypeId == ComputerSystemAssetTypeId; }
        }

        /// <summary>
        /// Gets the tracked items that are not deleted.
        /// </summary>
        public ItemCollection GetViewableItems()
        {
            return new ItemCollection(Items.Where(item => !item.IsDeleted));
        }

        /// <summary>
        /// Gets the tracked items deleted since the asset was last saved.
        /// </summary>
        public ItemCollection GetDeletedItems()
        {
            return new ItemCollection(Items.Where(item => item.IsDeleted));
        }

        /// <summary>
        /// Notes the general information fields, so that <see cref="GetModifiedGeneralInfoFields"/>
        /// can tell which of them change until <see cref="EndEdit"/>.
        /// </summary>
        public void BeginEdit()
        {
            _editSnapshot = GetGeneralInfoFields();
        }

        public void EndEdit()
        {
            _editSnapshot = null;
        }

        /// <summary>
        /// Gets the general information fields changed since <see cref="BeginEdit"/>, by name,
        /// with their new values.
        /// </summary>
        public Dictionary<string, object> GetModifiedGeneralInfoFields()
        {
            var current = GetGeneralInfoFields();
            var modified = new Dictionary<string, object>();
            foreach (var field in current)
            {
                object old;
                if (_editSnapshot == null || !_editSnapshot.TryGetValue(field.Key, out old) || !Equals(old, field.Value))
                {
                    modified[field.Key] = field.Value;
                }
            }
            return modified;
        }

        private Dictionary<string, object> GetGeneralInfoFields()
        {
            return new Dictionary<string, object>
            {
                { "UserId", User == null ? (int?)null : User.Id },
                { "Location", Location == null ? string.Empty : Location.Name },
                { "Department", Department == null ? string.Empty : Department.Name },
                { "DepartmentNumber", DepartmentNumber == null ? string.Empty : DepartmentNumber.Number },
            };
        }

        /// <summary>
        /// Gets or sets whether the stored tracked items were loaded into <see cref="Items"/>.
        /// </summary>
        [JsonIgnore]
        internal bool ItemsLoaded { get; set; }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            Items = Items ?? new ItemCollection();
        }
    }
}
