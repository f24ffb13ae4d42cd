using Newtonsoft.Json;
using System;

namespace PribeVio.Ignite.Domain.Synchronization
{
    /// <summary>
    /// Domain entity representing a change
    /// </summary>
    public class ChangeProjection : DomainEntity, IChangeProjection
    {
        internal ChangeProjection()
        {
            // Every projection, and every change built on it, is stored with this type tag.
            this.Type = "change";
        }

        /// <summary>
        /// Identifier of the next change
        /// </summary>
        [JsonProperty("nextChangeId")]
        public string NextChangeId { get; set; }

        /// <summary>
        /// Creates a new empty projection
        /// </summary>
        /// <returns></returns>
        public static ChangeProjection CreateNew()
        {
            return new ChangeProjection();
        }

        /// <summary>
        /// String representation of the change
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Shows the link to the next change, for example "change::a -> change::b"; the right
            // side is empty when NextChangeId is null.
            return Id + " -> " + NextChangeId;
        }
    }
}
