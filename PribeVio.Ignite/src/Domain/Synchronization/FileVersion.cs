using Newtonsoft.Json;
using System.Collections.Generic;

namespace PribeVio.Ignite.Domain.Synchronization
{
    /// <summary>
    /// A value object representing a new version of a file uploaded for a document in a tenant database
    /// </summary>
    public class FileVersion : ValueObject, IDocumentMetadata
    {
        /// <summary>
        /// Gets or sets the document identifier (optional
        /// </summary>
        [JsonProperty("documentId")]
        public string DocumentId { get; set; }

        /// <summary>
        /// Gets or sets the full name of the file
        /// </summary>
        [JsonProperty("fileInternalName")]
        public string FileInternalName { get; set; }

        /// <summary>
        /// Gets or sets the metadata about the document to which the file is attached
        /// </summary>
        [JsonProperty("metadata")]
        public Dictionary<string, object> Metadata { get; set; }

        /// <summary>
        /// Gets or sets the tenant id
        /// </summary>
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        /// <summary>
        /// Only the file name is required; tenant and document id may be null.
        /// </summary>
        public static FileVersion CreateNew(string tenantId, string documentId, string fileInternalName)
        {
            if (string.IsNullOrEmpty(fileInternalName))
            {
                throw new IgniteException("Invalid document id.");
            }

            var fileVersion = new FileVersion()
            {
                FileInternalName = fileInternalName,
                TenantId = tenantId,
                DocumentId = documentId
            };

            return fileVersion;
        }

        public static FileVersion CreateNew(DomainEntity domainEntity, string tenantId, string fileInternalName, Dictionary<string, object> metadata = null)
        {
            if (domainEntity == null)
            {
                throw new IgniteException("Invalid domain entity.");
            }

            // The file name is not checked on this path, unlike the three-argument overload.
            var fileVersion = new FileVersion()
            {
                FileInternalName = fileInternalName,
                TenantId = tenantId,
                DocumentId = domainEntity.Id
            };

            // Entity metadata is set first so that the caller's entries win on any duplicate key.
            fileVersion.AddMetadata(domainEntity);

            if (metadata != null && metadata.Count > 0)
            {
                fileVersion.AppendMetadata(metadata);
            }

            return fileVersion;
        }

        public void AddMetadata(DomainEntity domainEntity)
        {
            if (domainEntity != null)
            {
                // This replaces the whole dictionary, throwing away any earlier entries.
                this.Metadata = domainEntity.GetMetadata();
            };
        }

        /// <summary>
        /// Merges entries in, and later values overwrite earlier ones on the same key. When no
        /// metadata exists yet, the passed dictionary itself becomes the metadata.
        /// </summary>
        public void AppendMetadata(Dictionary<string, object> metadata)
        {
            if (metadata != null)
            {
                if (this.Metadata == null)
                {
                    this.Metadata = metadata;
                }
                else
                {
                    foreach (var item in metadata)
                    {
                        if (this.Metadata.ContainsKey(item.Key))
                        {
                            this.Metadata[item.Key] = item.Value;
                        }
                        else
                        {
                            this.Metadata.Add(item.Key, item.Value);
                        }
                    }
                }
            }
        }

        public override string ToString()
        {
            // Formatted as tenant(file name).
            return $@"{this.TenantId}({this.FileInternalName})";
        }
    }
}
