using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;

namespace PribeVio.Ignite.Domain.Synchronization
{
    /// <summary>
    /// A domain entity representing a client branch
    /// </summary>
    public class ClientBranch : Branch, IClientBranch
    {
        /// <summary>
        /// Client branches are created only inside this assembly, for example through
        /// ServerBranch.CreateClientBranch.
        /// </summary>
        internal ClientBranch()
        {
        }

        /// <summary>
        /// Gets the flag indicating that this branch needs to be synchronized for the first time
        /// </summary>
        [JsonIgnore]
        public bool NeedsFirstSync { get; internal set; }

        /// <summary>
        /// Gets or sets the identifier of the corresponding server branch
        /// </summary>
        [JsonProperty("serverBranchId")]
        public string ServerBranchId { get; set; }

        /// <summary>
        /// Gets or sets the change identifier last processed by the server
        /// </summary>
        [JsonProperty("serverChangeId")]
        public string ServerChangeId { get; set; }

        /// <summary>
        /// Gets or sets the date and time of the last synchronization
        /// </summary>
        [JsonProperty("synchronizedAt")]
        public DateTime? SynchronizedAt { get; set; }

        /// <summary>
        /// Returns the string representation of the client branch
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The format is "id | tenant | server change | tail:head"; any null part shows as
            // empty.
            return this.Id + " | " + this.TenantId + " | " + this.ServerChangeId + " | " + TailChangeId + ":" + this.HeadChangeId;
        }
    }
}
