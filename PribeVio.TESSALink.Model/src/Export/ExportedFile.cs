/*
 * Records a file exported for a tenant: the attachment, the owning tenant id and a removed flag.
 * The internal constructor leaves creation to the CreateNew factories, which chain the public
 * setters on a fresh instance. Update later copies the file and the flag from another instance but
 * keeps the tenant.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.Export
{
    [NotSynchronizable]
    public class ExportedFile : DomainEntity, IExportedFile, IAggregateRoot
    {
        private Attachment _file;
        private bool _removed;
        private string _tenantId;

        internal ExportedFile() { }

        [Required]
        [JsonProperty("file")]
        public Attachment File
        {
            get
            { return _file; }
            set
            {
                SetProperty(ref _file, value);
            }
        }

        /// <summary>
        /// Required is always satisfied for a non-nullable bool; a new instance reads false until
        /// it is set.
        /// </summary>
        [Required]
        [JsonProperty("removed")]
        public bool Removed
        {
            get
            { return _removed; }
            set
            {
                SetProperty(ref _removed, value);
            }
        }

        [Required]
        [ReferencedDomainEntity(typeof(Tenant))]
        [JsonProperty("tenantId")]
        public string TenantId
        {
            get
            { return _tenantId; }
            set
            {
                SetProperty(ref _tenantId, value);
            }
        }

        public static ExportedFile CreateNew(string tenantId, Attachment file, bool removed)
        {
            return new ExportedFile().SetTenantId(tenantId)
                                     .SetFile(file)
                                     .SetRemoved(removed);
        }

        /// <summary>
        /// Takes the owner from tenantId rather than from the source instance.
        /// </summary>
        public static ExportedFile CreateNew(string tenantId, IExportedFile exportedFile)
        {
            return ExportedFile.CreateNew(tenantId, exportedFile.File, exportedFile.Removed);
        }

        public ExportedFile SetFile(Attachment file)
        {
            File = file;
            return this;
        }

        public ExportedFile SetRemoved(bool removed)
        {
            Removed = removed;
            return this;
        }

        public ExportedFile SetTenantId(string tenantId)
        {
            TenantId = tenantId;
            return this;
        }

        /// <summary>
        /// TenantId is not copied, so an update never moves the file to another tenant; a null
        /// argument throws NullReferenceException when File is read.
        /// </summary>
        public ExportedFile Update(ExportedFile exportedFile)
        {
            return SetFile(exportedFile.File).SetRemoved(exportedFile.Removed);
        }
    }
}
