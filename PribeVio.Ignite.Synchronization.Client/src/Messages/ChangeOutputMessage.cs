/*
 * Wire form of a Change exchanged with the hub. The constructor copies a change's id, document
 * revisions, file names and next change id. ToChange rebuilds a Change through Change.CreateNew
 * with a tenant id supplied by the caller, since the constructor copies none.
 */
using PribeVio.Ignite.Domain;
using PribeVio.Ignite.Domain.Synchronization;
using Newtonsoft.Json;

namespace PribeVio.Ignite.Synchronization.Client.Messages
{
    public class ChangeOutputMessage: Change
    {
        public ChangeOutputMessage()
        {
        }

        public ChangeOutputMessage(Change change)
        {
            Id = change.Id;
            DocumentRevisions = change.DocumentRevisions;
            FileInternalNames = change.FileInternalNames;
            NextChangeId = change.NextChangeId;
        }

        [JsonProperty("id")]
        public string? Id { get; set; }

        public Change ToChange(string tenantId)
        {
            var change = Change.CreateNew(tenantId, DocumentRevisions, FileInternalNames);
            change.Id = Id;
            change.NextChangeId = NextChangeId;

            return change;
        }
    }
}
