/*
 * Checks which DocumentVersion records ChangeListHelper.GetSelectedDocumentVersions keeps for a
 * choice built from ApplicationSpecificSelectiveSynchronizationOptions. Doc fills only the
 * metadata keys it is given, so an absent field is truly missing. The tests cover owner with start
 * date and metadata documents, owner-or-location without metadata documents, and choices that
 * select everything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PribeVio.Ignite.Domain.Synchronization;
using Xunit;

namespace PribeVio.Ignite.Tests
{
    /// <summary>
    /// A user's selective sync choice (owners, locations, start date, metadata) picks the
    /// documents a device pulls.
    /// </summary>
    public class SelectiveSynchronizationTests
    {
        /// <summary>
        /// Only non-null arguments become metadata entries; completedDate is an object so a
        /// DateTime or a date string can be stored.
        /// </summary>
        private static DocumentVersion Doc(string id, string ownerId = null, string locationId = null, object completedDate = null, bool? isMetadata = null)
        {
            var metadata = new Dictionary<string, object>();
            if (ownerId != null) metadata["ownerId"] = ownerId;
            if (locationId != null) metadata["locationId"] = locationId;
            if (completedDate != null) metadata["completedDate"] = completedDate;
            if (isMetadata != null) metadata["isMetadata"] = isMetadata;
            return DocumentVersion.CreateNew(id, 1, 0, metadata);
        }

        /// <summary>
        /// Sorted so the assertions do not depend on the order selection returns.
        /// </summary>
        private static string[] Ids(IEnumerable<DocumentVersion> documents) => documents.Select(x => x.DocumentId).OrderBy(x => x).ToArray();

        [Fact]
        public void Owner_start_date_and_metadata_choices_select_the_documents_to_pull()
        {
            // The start is 15:00 on 10 January; owner-a is the only owner chosen.
            var choice = new ApplicationSpecificSelectiveSynchronizationOptions
            {
                IncludeMetadataDocuments = true,
                OwnerIds = new ObservableCollection<string> { "owner-a" },
                StartDate = new DateTime(2024, 1, 10, 15, 0, 0)
            };

            // a-recent completed at 09:00 on the start day and is still kept, so the start hour is
            // not applied. a-old, given as a string, falls before the start and is dropped.
            // a-undated has no completion date and is kept. b-recent has the wrong owner and is
            // dropped. template is kept as a metadata document.
            var documents = new[]
            {
                Doc("template", isMetadata: true),
                Doc("a-recent", ownerId: "owner-a", completedDate: new DateTime(2024, 1, 10, 9, 0, 0)),
                Doc("a-old", ownerId: "owner-a", completedDate: "2023-12-31T23:00:00"),
                Doc("a-undated", ownerId: "owner-a"),
                Doc("b-recent", ownerId: "owner-b", completedDate: new DateTime(2024, 2, 1)),
            };

            var selected = ChangeListHelper.GetSelectedDocumentVersions(documents, choice.Build());

            Assert.Equal(new[] { "a-recent", "a-undated", "template" }, Ids(selected));
        }

        [Fact]
        public void Without_metadata_documents_only_matching_owner_or_location_documents_are_pulled()
        {
            var choice = new ApplicationSpecificSelectiveSynchronizationOptions
            {
                OwnerIds = new ObservableCollection<string> { "owner-a" },
                LocationIds = new ObservableCollection<string> { "yard-2" }
            };

            // template has owner-a but is dropped because metadata documents are not included.
            // Owner and location combine as either-or: a-1 matches by owner and b-2 by location.
            // b-1 matches neither and is dropped.
            var documents = new[]
            {
                Doc("template", ownerId: "owner-a", isMetadata: true),
                Doc("a-1", ownerId: "owner-a", locationId: "yard-1"),
                Doc("b-2", ownerId: "owner-b", locationId: "yard-2"),
                Doc("b-1", ownerId: "owner-b", locationId: "yard-1"),
            };

            var selected = ChangeListHelper.GetSelectedDocumentVersions(documents, choice.Build());

            Assert.Equal(new[] { "a-1", "b-2" }, Ids(selected));
        }

        [Fact]
        public void No_choice_pulls_everything()
        {
            var documents = new[] { Doc("x", ownerId: "owner-a"), Doc("y", isMetadata: true) };

            // A null choice keeps every document, as does a choice with only
            // IncludeMetadataDocuments set and no owner, location or start date.
            Assert.Equal(new[] { "x", "y" }, Ids(ChangeListHelper.GetSelectedDocumentVersions(documents, null)));
            Assert.Equal(new[] { "x", "y" }, Ids(ChangeListHelper.GetSelectedDocumentVersions(documents, new ApplicationSpecificSelectiveSynchronizationOptions { IncludeMetadataDocuments = true }.Build())));
        }
    }
}
