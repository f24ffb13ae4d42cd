using Newtonsoft.Json;
using System.Linq;

namespace PribeVio.TESSALink.WebApi.Messages.Tenants
{
    /// <summary>
    /// Represents an output message for a customer tenant.
    /// </summary>
    public class CustomerOutputMessage : TenantMessage<CustomerOutputMessage>, ITenantOutputMessage
    {
        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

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
