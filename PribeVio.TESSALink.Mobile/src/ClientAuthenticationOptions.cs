/*
 * Client authentication settings whose properties map to camelCase JSON keys through Newtonsoft
 * attributes, so a JSON document can populate them.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Mobile
{
    public class ClientAuthenticationOptions
    {
        [JsonProperty("audience")]
        public string Audience { get; set; }
        [JsonProperty("clientId")]
        public string ClientId { get; set; }
        [JsonProperty("domain")]
        public string Domain { get; set; }
        [JsonProperty("scopes")]
        public string Scopes { get; set; }
        [JsonProperty("clientSecret")]
        public string ClientSecret { get; set; }
    }
}
