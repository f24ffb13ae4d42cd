using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;
using System.Linq;

namespace PribeVio.TESSALink.WebApi.Messages.Tenants
{
    /// <summary>
    /// Represents an output message for the tenant.
    /// </summary>
    public class TenantProjectionOutputMessage : TenantProjectionMessage<TenantProjectionOutputMessage>, ITenantProjectionOutputMessage
    {
        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        /// <summary>
        /// Returns a <see cref="TenantProjection"/> instance from the object being called.
        /// </summary>
        public TenantProjection ToTenant()
        {
            // The projection is built from this message and then given its Id.
            TenantProjection tenant = TenantProjection.CreateNew(this);
            // Assigned last so the message's Id wins over anything CreateNew set; a null Id
            // carries through as null.
            tenant.Id = Id;
            return tenant;
        }
    }
}
