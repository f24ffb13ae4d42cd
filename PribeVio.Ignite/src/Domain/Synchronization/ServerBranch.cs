using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace PribeVio.Ignite.Domain.Synchronization
{
    /// <summary>
    /// A domain entity representing a server branch
    /// </summary>
    public class ServerBranch : Branch, IServerBranch
    {
        internal ServerBranch()
        {
        }

        /// <summary>
        /// Creates a new instance of the server branch
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public static ServerBranch CreateNew(string tenantId)
        {
            // The new branch has only a tenant; Id and the change pointers are left at their
            // defaults.
            var branch = new ServerBranch()
            {
                TenantId = tenantId
            };

            return branch;
        }

        /// <summary>
        /// Creates a corresponding client branch
        /// </summary>
        /// <returns></returns>
        public ClientBranch CreateClientBranch()
        {
            // The client starts from the server's current head, so it receives only later changes.
            // NeedsFirstSync is left false.
            var clientBranch = new ClientBranch()
            {
                ServerChangeId = this.HeadChangeId,
                ServerBranchId = this.Id,
                TenantId = this.TenantId
            };

            return clientBranch;
        }

        /// <summary>
        /// Returns the string representation of the server branch
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The format is "id | tenant | tail:head".
            return this.Id + " | " + this.TenantId + " | " + TailChangeId + ":" + this.HeadChangeId;
        }
    }
}
