using PribeVio.Ignite.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PribeVio.Ignite.Domain.Synchronization
{
    /// <summary>
    /// A domain entity representing a change in data in a database
    /// </summary>
    public class Change : ChangeProjection, IChange
    {
        /// <summary>
        /// A list of details of documents revised between PreviousChangeId and NextChangeId
        /// </summary>
        [JsonProperty("documentRevisions")]
        public List<DocumentVersion> DocumentRevisions { get; set; }

        /// <summary>
        /// A list if references to versions of files uploaded between PreviousChangeId and NextChangeId
        /// </summary>
        [JsonProperty("fileInternalNames")]
        public List<FileVersion> FileInternalNames { get; set; }

        /// <summary>
        /// Creates a first change before the given change
        /// </summary>
        /// <param name="nextChange"></param>
        /// <returns></returns>
        public static Change CreateFirst(Change nextChange)
        {
            // Only a change that already carries at least one document revision can get a head
            // placed before it; a null change, a null list or an empty list all throw.
            if (nextChange == null || nextChange.DocumentRevisions == null || nextChange.DocumentRevisions.Any() == false)
                throw new IgniteException("Invalid change.");

            // The new head holds no revisions, files or tenant id; it only points forward to the
            // given change.
            var head = new Change()
            {
                Id = "change::" + Guid.NewGuid(),
                NextChangeId = nextChange.Id
            };

            return head;
        }

        /// <summary>
        /// Creates a new instance of a change
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="documentRevisions"></param>
        /// <returns></returns>
        public static Change CreateNew(string tenantId, List<DocumentVersion> documentRevisions)
        {
            return CreateNew(tenantId, documentRevisions, null);
        }

        /// <summary>
        /// Creates a new instance of a change
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="fileInternalNames"></param>
        /// <returns></returns>
        public static Change CreateNew(string tenantId, List<FileVersion> fileInternalNames)
        {
            return CreateNew(tenantId, null, fileInternalNames);
        }

        /// <summary>
        /// Creates a new instance of a change
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="documentVersions"></param>
        /// <param name="fileInternalNames"></param>
        /// <returns></returns>
        public static Change CreateNew(string tenantId, List<DocumentVersion> documentVersions, List<FileVersion> fileInternalNames)
        {
            // Either list may be null, so callers must check both before reading them. Each call
            // makes a fresh "change::" identifier, so two changes with the same lists still
            // differ.
            var change = new Change()
            {
                DocumentRevisions = documentVersions,
                FileInternalNames = fileInternalNames,
                Id = "change::" + Guid.NewGuid(),
                TenantId = tenantId
            };

            return change;
        }

        /// <summary>
        /// Filters all changes (document revisions and file internal names) against a given 
        /// set of selective synchronization options
        /// </summary>
        /// <param name="selectiveSynchronizationOptions">Options for selective synchronization</param>
        public void Filter(SelectiveSynchronizationOptions selectiveSynchronizationOptions)
        {
            // Null options mean no filtering, and both lists are left as they are.
            if (selectiveSynchronizationOptions != null)
            {
                // Null or empty lists are skipped, so an empty list stays empty rather than being
                // replaced.
                if (DocumentRevisions != null && DocumentRevisions.Any())
                {
                    // The filtered result is copied into a new list, replacing the reference this
                    // change held before.
                    this.DocumentRevisions = ChangeListHelper.GetSelectedDocumentVersions(this.DocumentRevisions, selectiveSynchronizationOptions).ToList();
                }

                if (FileInternalNames != null && FileInternalNames.Any())
                {
                    this.FileInternalNames = ChangeListHelper.GetSelectedFileVersions(this.FileInternalNames, selectiveSynchronizationOptions).ToList();
                }
            }
        }

        /// <summary>
        /// Splits a list of changes (documents and files) into a list of smaller changes
        /// </summary>
        /// <param name="chunkSize"></param>
        /// <returns></returns>
        public IEnumerable<Change> Split(int chunkSize = 100)
        {
            // Document and file chunks go into separate changes, so no change in the result mixes
            // both kinds. With 250 revisions, 30 files and the default size of 100, the result is
            // 3 document changes and then 1 file change.
            var result = new List<Change>();
            if (DocumentRevisions != null && DocumentRevisions.Any())
            {
                var documentRevisions = this.DocumentRevisions.Split(chunkSize);
                // Each chunk becomes a new change with its own identifier and the same tenant, but
                // NextChangeId is not carried over, so the chunks are not linked to one another.
                result.AddRange(documentRevisions.Select(x => Change.CreateNew(this.TenantId, x.ToList())));
            }

            if (FileInternalNames != null && FileInternalNames.Any())
            {
                var fileRevisions = this.FileInternalNames.Split(chunkSize);
                result.AddRange(fileRevisions.Select(x => Change.CreateNew(this.TenantId, fileInternalNames: x.ToList())));
            }

            // If both lists are null or empty, the result is an empty list.
            return result;
        }
    }
}
