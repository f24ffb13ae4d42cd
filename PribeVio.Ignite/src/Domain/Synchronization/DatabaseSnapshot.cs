using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.Ignite.Domain.Synchronization
{
    /// <summary>
    /// Holds two head pointers for one tenant; the Required attributes mark all three values as
    /// mandatory for validation.
    /// </summary>
    public class DatabaseSnapshot : DomainEntity, IAggregateRoot
    {
        /// <summary>
        /// Outside this assembly, instances come only from CreateNew or from deserialization.
        /// </summary>
        internal DatabaseSnapshot()
        {
        }

        /// <summary>
        /// Gets or sets the global head change identifier
        /// </summary>
        [Required]
        [JsonProperty("globalHeadChangeId")]
        public string GlobalHeadChangeId { get; set; }

        /// <summary>
        /// Gets or sets the head change identifier
        /// </summary>
        [Required]
        [JsonProperty("headChangeId")]
        public string HeadChangeId { get; set; }

        /// <summary>
        /// Gets or sets the tenant id
        /// </summary>
        [Required]
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="headChangeId"></param>
        /// <param name="globalHeadChangeId"></param>
        /// <returns></returns>
        public static DatabaseSnapshot CreateNew(string tenantId, string headChangeId, string globalHeadChangeId)
        {
            // No argument is checked here, so null values pass through until validation runs.
            var databaseSnapshot = new DatabaseSnapshot()
            {
                HeadChangeId = headChangeId,
                GlobalHeadChangeId = globalHeadChangeId,
                TenantId = tenantId
            };

            return databaseSnapshot;
        }

        /// <summary>
        /// Updates thie existing instance
        /// </summary>
        /// <param name="databaseSnapshot"></param>
        /// <returns></returns>
        public DatabaseSnapshot Update(DatabaseSnapshot databaseSnapshot)
        {
            // Only the two head pointers are copied. TenantId and Id keep their current values,
            // and a null argument throws.
            this.HeadChangeId = databaseSnapshot.HeadChangeId;
            this.GlobalHeadChangeId = databaseSnapshot.GlobalHeadChangeId;
            return this;
        }
    }
}
