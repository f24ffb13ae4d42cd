/*
 * Describes one document revision as an id, major and minor version numbers and a metadata
 * dictionary. The CreateNew overloads that take a bare id chain down, filling in defaults, to the
 * four-argument form, which rejects a null or empty id and always sets Metadata. The entity
 * overload reads the id, versions and metadata from a DomainEntity. AppendMetadata then merges
 * extra entries over the existing ones, with the incoming values winning.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PribeVio.Ignite.Domain.Synchronization
{
    /// <summary>
    /// A value object representing change in a document identified by a document id
    /// </summary>
    public class DocumentVersion : ValueObject, IDocumentMetadata
    {
        /// <summary>
        /// Gets or sets the document identifier
        /// </summary>
        [JsonProperty("documentId")]
        public string DocumentId { get; set; }

        /// <summary>
        /// Gets or sets the major version of the document
        /// </summary>
        [JsonProperty("majorVersion")]
        public int MajorVersion { get; set; }

        /// <summary>
        /// Gets or sets the metadata about the document
        /// </summary>
        [JsonProperty("metadata")]
        public Dictionary<string, object> Metadata { get; set; } 

        /// <summary>
        /// Gets or sets the minor version of the document
        /// </summary>
        [JsonProperty("minorVersion")]
        public int MinorVersion { get; set; }

        /// <summary>
        /// Defaults to version 1.0, so CreateNew("doc1") formats as doc1(1.0).
        /// </summary>
        public static DocumentVersion CreateNew(string documentId)
        {
            return CreateNew(documentId, 1);
        }

        public static DocumentVersion CreateNew(string documentId, int majorVersion)
        {
            return CreateNew(documentId, majorVersion, 0);
        }

        /// <summary>
        /// A three-argument call binds here rather than to the overload with the optional
        /// parameter, because C# prefers the candidate that needs no default filled in.
        /// </summary>
        public static DocumentVersion CreateNew(string documentId, int majorVersion, int minorVersion)
        {
            return CreateNew(documentId, majorVersion, minorVersion, null);
        }

        public static DocumentVersion CreateNew(string documentId, int majorVersion, int minorVersion, Dictionary<string, object> metadata = null)
        {
            if (String.IsNullOrEmpty(documentId))
            {
                throw new IgniteException("Invalid document id.");
            }

            var documentVersion = new DocumentVersion()
            {
                DocumentId = documentId,
                MajorVersion = majorVersion,
                MinorVersion = minorVersion
            };

            if (metadata != null)
            {
                documentVersion.Metadata = metadata;
            }
            else
            {
                // An empty dictionary replaces null so callers can add entries without checking
                // for null.
                documentVersion.Metadata = new Dictionary<string, object>();
            }

            return documentVersion;
        }

        public static DocumentVersion CreateNew(DomainEntity domainEntity, Dictionary<string, object> metadata = null)
        {
            if (domainEntity == null)
            {
                throw new IgniteException("Invalid domain entity.");
            }

            // Versions missing on the entity become 0, so an unversioned entity yields 0.0.
            var documentVersion = new DocumentVersion()
            {
                DocumentId = domainEntity.Id,
                MajorVersion = domainEntity.MajorVersion ?? default,
                MinorVersion = domainEntity.MinorVersion ?? default
            };

            // AddMetadata replaces the whole dictionary with the entity's own metadata, so it must
            // run before AppendMetadata or the appended entries would be lost.
            documentVersion.AddMetadata(domainEntity);

            // An empty extra dictionary is skipped, leaving exactly what GetMetadata returned.
            if (metadata != null && metadata.Count > 0)
            {
                documentVersion.AppendMetadata(metadata);
            }

            return documentVersion;
        }

        public void AddMetadata(DomainEntity domainEntity)
        {
            if (domainEntity != null)
            {
                this.Metadata = domainEntity.GetMetadata();
            };
        }

        public void AppendMetadata(Dictionary<string, object> metadata)
        {
            if (metadata != null)
            {
                if (this.Metadata == null)
                {
                    // The caller's dictionary is adopted by reference, so later changes made
                    // through either reference show in both.
                    this.Metadata = metadata;
                }
                else
                {
                    foreach (var item in metadata)
                    {
                        // Existing keys are overwritten: {a:1,b:2} merged with {b:3,c:4} gives
                        // {a:1,b:3,c:4}.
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

        /// <summary>
        /// Formats as id(major.minor), for example doc1(2.5).
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}({1}.{2})", DocumentId, MajorVersion, MinorVersion);
        }
    }
}
