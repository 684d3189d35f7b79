using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TrackIt.Application.Web.Base.Models;
using TrackIt.Core.BOM.FileAttachment;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.FileStorage;

namespace TrackIt.Application.Web.Base.Controllers
{
    /// <summary>
    /// The attachments a record being edited has pending, under the Guid the client gives the
    /// edit: files added go to the temporary folder "Temp/{guid}" of their kind's repository,
    /// and the list of added files and of names to delete is kept on disk beside them, in the
    /// "Pending" repository, until the record is saved or the edit dropped.
    /// </summary>
    public class AttachmentService
    {
        private const string PendingRepository = "Pending";
        private const string TemporaryFolder = "Temp";
        private static readonly object SyncRoot = new object();

        public AttachmentService(TrackItController controller)
        {
        }

        /// <summary>
        /// Gets the key of the folder, in a repository, that holds the files added under the Guid.
        /// </summary>
        public string GetTemporaryAttachmentDirectory(Guid guid)
        {
            return Path.Combine(TemporaryFolder, guid.ToString("D"));
        }

        /// <summary>
        /// Stores a file added under the Guid and lists it, replacing a file added before with
        /// the same name.
        /// </summary>
        public void Add(BaseAttachmentType type, Guid guid, AttachmentDTO attachment, byte[] data)
        {
            using (var storage = FileStorageFactory.GetInstance())
            {
                storage.Create(new FileContent(data), BaseAttachmentFactory.GetBaseAttachment(type).Repository,
                               Path.Combine(GetTemporaryAttachmentDirectory(guid), Path.GetFileName(attachment.Name)));
            }
            lock (SyncRoot)
            {
                var added = GetAddedAttachments(guid);
                added.RemoveAll(a => string.Equals(a.Name, attachment.Name, StringComparison.OrdinalIgnoreCase));
                added.Add(attachment);
                SetAddedAttachments(guid, added);
            }
        }

        /// <summary>
        /// Gets the content of an attachment: the file added under the Guid when there is one of
        /// that name, else the file stored with the record.
        /// </summary>
        public byte[] Get(BaseAttachmentType type, int id, Guid guid, string name)
        {
            var repository = BaseAttachmentFactory.GetBaseAttachment(type).Repository;
            using (var storage = FileStorageFactory.GetInstance())
            {
                var temporaryKey = Path.Combine(GetTemporaryAttachmentDirectory(guid), Path.GetFileName(name));
                // An added file is kept in the repository of the type it was added as, which may
                // differ from the type asked (an order's PDF added to an e-mail).
                var added = GetAddedAttachments(guid).FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
                var addedRepository = added == null ? repository : BaseAttachmentFactory.GetBaseAttachment(added.Type).Repository;
                if (added != null && storage.Exists(addedRepository, temporaryKey))
                {
                    return storage.Get(addedRepository, temporaryKey).RawBytes;
                }
                return storage.Get(repository, FileStoragePath.GetFileStoragePath(id, name)).RawBytes;
            }
        }

        /// <summary>
        /// Gets the files added under the Guid; none gives an empty list.
        /// </summary>
        public List<AttachmentDTO> GetAddedAttachments(Guid guid)
        {
            return ReadPending(guid).Added;
        }

        public void SetAddedAttachments(Guid guid, List<AttachmentDTO> attachments)
        {
            var pending = ReadPending(guid);
            pending.Added = attachments ?? new List<AttachmentDTO>();
            WritePending(guid, pending);
        }

        /// <summary>
        /// Gets the names of the stored files the edit under the Guid deletes.
        /// </summary>
        public List<string> GetDeletedAttachmentNames(Guid guid)
        {
            return ReadPending(guid).Deleted;
        }

        /// <summary>
        /// Applies what is pending under the Guid to the record's attachment list: the names
        /// deleted are taken off, the files added put on (replacing those of the same name).
        /// </summary>
        public void ProcessAttachments(AttachmentCollection attachments, Guid guid)
        {
            foreach (var name in GetDeletedAttachmentNames(guid))
            {
                attachments.RemoveAll(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
            }
            foreach (var added in GetAddedAttachments(guid))
            {
                attachments.RemoveAll(a => string.Equals(a.Name, added.Name, StringComparison.OrdinalIgnoreCase));
                attachments.Add(new RecordAttachment
                {
                    Name = added.Name,
                    Size = added.Size,
                    CreatedBy = added.CreatedBy,
                    CreationDate = added.CreationDate,
                    LastModifiedBy = added.LastModifiedBy,
                    LastModifiedDate = added.LastModifiedDate,
                });
            }
        }

        /// <summary>
        /// After the record with the id was saved: moves the files added under the Guid into the
        /// record's folder, deletes the stored files of the names deleted, and drops what was
        /// pending.
        /// </summary>
        public void SynchronizeAttachments(AttachmentCollection attachments, BaseAttachmentType type, int id, Guid guid)
        {
            SynchronizeAttachments(attachments, null, type, id, guid);
        }

        /// <summary>
        /// After the record with the id was saved: moves the files added under the Guid into the
        /// record's folder, deletes the stored files of the names deleted, and drops what was
        /// pending. The record's own files (such as an asset's graphic) are left alone.
        /// </summary>
        public void SynchronizeAttachments(AttachmentCollection attachments, FileAttachmentCollection fileAttachments, BaseAttachmentType type, int id, Guid guid)
        {
            var repository = BaseAttachmentFactory.GetBaseAttachment(type).Repository;
            using (var storage = FileStorageFactory.GetInstance())
            {
                foreach (var name in GetDeletedAttachmentNames(guid))
                {
                    if (attachments.Find(name) == null)
                    {
                        storage.Delete(repository, FileStoragePath.GetFileStoragePath(id, name));
                    }
                }
                foreach (var added in GetAddedAttachments(guid))
                {
                    var temporaryKey = Path.Combine(GetTemporaryAttachmentDirectory(guid), Path.GetFileName(added.Name));
                    if (storage.Exists(repository, temporaryKey))
                    {
                        storage.Copy(repository, temporaryKey, FileStoragePath.GetFileStoragePath(id, added.Name));
                    }
                }
            }
            ClearPendingAttachments(guid, type);
        }

        /// <summary>
        /// Drops what is pending under the Guid: the added files, of the kind and of the kinds
        /// they were added as, and both lists.
        /// </summary>
        public void ClearPendingAttachments(Guid guid, BaseAttachmentType type)
        {
            var types = GetAddedAttachments(guid).Select(a => a.Type).Concat(new[] { type }).Distinct().ToList();
            using (var storage = FileStorageFactory.GetInstance())
            {
                types.ForEach(t => storage.DeleteFolder(BaseAttachmentFactory.GetBaseAttachment(t).Repository, GetTemporaryAttachmentDirectory(guid)));
                storage.Delete(PendingRepository, PendingKey(guid));
            }
        }

        private static string PendingKey(Guid guid)
        {
            return guid.ToString("D") + ".json";
        }

        private static PendingAttachments ReadPending(Guid guid)
        {
            using (var storage = FileStorageFactory.GetInstance())
            {
                if (!storage.Exists(PendingRepository, PendingKey(guid)))
                {
                    return new PendingAttachments();
                }
                var json = System.Text.Encoding.UTF8.GetString(storage.Get(PendingRepository, PendingKey(guid)).RawBytes);
                return JsonConvert.DeserializeObject<PendingAttachments>(json) ?? new PendingAttachments();
            }
        }

        private static void WritePending(Guid guid, PendingAttachments pending)
        {
            using (var storage = FileStorageFactory.GetInstance())
            {
                storage.Create(new FileContent(System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(pending))), PendingRepository, PendingKey(guid));
            }
        }

        private sealed class PendingAttachments
        {
            public PendingAttachments()
            {
                Added = new List<AttachmentDTO>();
                Deleted = new List<string>();
            }

            public List<AttachmentDTO> Added { get; set; }

            public List<string> Deleted { get; set; }
        }
    }
}
