/*
 * Wire form of a ClientBranch, derived from it, with its own JSON-named Id and SynchronizedAt. The
 * constructor copies the branch's id, its head, tail, server branch and server change ids, and its
 * sync time; the tenant is not copied.
 */
using PribeVio.Ignite.Domain;
using PribeVio.Ignite.Domain.Synchronization;
using Newtonsoft.Json;
using System;

namespace PribeVio.Ignite.Synchronization.Client.Messages
{
    public class ClientBranchOutputMessage: ClientBranch
    {
        public ClientBranchOutputMessage()
        {
        }

        public ClientBranchOutputMessage(ClientBranch clientBranch)
        {
            Id = clientBranch.Id;
            HeadChangeId = clientBranch.HeadChangeId;
            ServerBranchId = clientBranch.ServerBranchId;
            ServerChangeId = clientBranch.ServerChangeId;
            TailChangeId = clientBranch.TailChangeId;
            SynchronizedAt = clientBranch.SynchronizedAt;
        }

        [JsonProperty("id")]
        public string? Id { get; set; }

        [JsonProperty("synchronizedAt")]
        public DateTime? SynchronizedAt { get; set; }

        /// <summary>
        /// Builds a plain ClientBranch rather than returning this message, copying the six values
        /// and taking the tenant from the argument.
        /// </summary>
        public ClientBranch ToClientBranch(string tenantId)
        {
            var clientBranch = new ClientBranch
            {
                Id = Id,
                HeadChangeId = HeadChangeId,
                ServerBranchId = ServerBranchId,
                ServerChangeId = ServerChangeId,
                SynchronizedAt = SynchronizedAt,
                TailChangeId = TailChangeId,
                TenantId = tenantId
            };

            return clientBranch;
        }
    }
}
