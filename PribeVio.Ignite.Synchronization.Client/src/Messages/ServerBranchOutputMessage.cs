/*
 * Wire form of a ServerBranch, read by GetServerBranch. The constructor copies id, head and tail
 * change ids. ToServerBranch builds a plain ServerBranch from those values with the tenant id
 * passed in, because the constructor copies no tenant.
 */
using PribeVio.Ignite.Domain;
using PribeVio.Ignite.Domain.Synchronization;
using Newtonsoft.Json;

namespace PribeVio.Ignite.Synchronization.Client.Messages
{
    public class ServerBranchOutputMessage: ServerBranch
    {
        public ServerBranchOutputMessage()
        {
        }

        public ServerBranchOutputMessage(ServerBranch clientBranch)
        {
            Id = clientBranch.Id;
            HeadChangeId = clientBranch.HeadChangeId;
            TailChangeId = clientBranch.TailChangeId;
        }

        [JsonProperty("id")]
        public string? Id { get; set; }

        public ServerBranch ToServerBranch(string tenantId)
        {
            var serverBranch = new ServerBranch
            {
                Id = Id,
                HeadChangeId = HeadChangeId,
                TailChangeId = TailChangeId,
                TenantId = tenantId
            };

            return serverBranch;
        }
    }
}
