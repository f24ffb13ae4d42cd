using Newtonsoft.Json;
using System.Linq;

namespace PribeVio.TESSALink.WebApi.Messages.Tenants
{
    /// <summary>
    /// Represents an output message for the projection of a customer tenant.
    /// </summary>
    public class CustomerProjectionOutputMessage : TenantProjectionMessage<CustomerProjectionOutputMessage>, ITenantProjectionOutputMessage
    {
        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        /// <summary>
        /// Gets whether the tenant is a head office or not.
        /// </summary>
        [JsonProperty("isHeadOffice")]
        public bool IsHeadOffice => Branches != null && Branches.Any();

        /// <summary>
        /// Gets or sets the name of the tenant.
        /// </summary>
        [JsonProperty("tenantName")]
        public string TenantName { get; set; }
    }
}
