/*
 * Describes a user for JSON exchange: contact details, tenant id and raw signature bytes.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.ViewModels.Shared.TestBenchModels
{
    public class User
    {
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// Json.NET writes this byte array as a base64 string, as it does for every byte[] in these
        /// models.
        /// </summary>
        [JsonProperty("signature")]
        public byte[] Signature { get; set; }
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }
    }
}
