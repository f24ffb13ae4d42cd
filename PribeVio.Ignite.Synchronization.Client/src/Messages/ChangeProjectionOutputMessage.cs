/*
 * Wire form of a ChangeProjection that, unlike the other message types, does not derive from its
 * domain type and carries the tenant id itself. The constructor copies id, next change id and
 * tenant id. ToChange builds a fresh projection with ChangeProjection.CreateNew and copies the
 * same three values back.
 */
using PribeVio.Ignite.Domain;
using PribeVio.Ignite.Domain.Synchronization;
using Newtonsoft.Json;

namespace PribeVio.Ignite.Synchronization.Client.Messages
{
    public class ChangeProjectionOutputMessage
    {
        public ChangeProjectionOutputMessage()
        {
        }

        public ChangeProjectionOutputMessage(ChangeProjection changeProjection)
        {
            Id = changeProjection.Id;
            NextChangeId = changeProjection.NextChangeId;
            TenantId = changeProjection.TenantId!;
        }

        [JsonProperty("id")]
        public string? Id { get; set; }

        [JsonProperty("nextChangeId")]
        public string? NextChangeId { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; } = default!;

        public ChangeProjection ToChange()
        {
            var change = ChangeProjection.CreateNew();
            change.Id = Id;
            change.NextChangeId = NextChangeId;
            change.TenantId = TenantId;

            return change;
        }
    }
}
