/*
 * Holds a user's app_metadata block: the active TenantId and IsGovUser flag, a display Name, and
 * permissions either per tenant in UserIdentities or in an older single Authorization block.
 */
using PribeVio.Ignite.Security;
using Newtonsoft.Json;

namespace PribeVio.Ignite.AuthenticationProviders.Auth0.Model
{
    public class Auth0UserApplicationMetadata
    {
        [JsonProperty("authorization")]
        public ApplicationUserAuthorization Authorization { get; internal set; }

        [JsonProperty("isGovUser")]
        public bool IsGovUser { get; internal set; }

        [JsonProperty("name")]
        public string Name { get; internal set; }

        /// <summary>
        /// Selects which UserIdentities entry Auth0User.Permissions returns; SwitchIdentity
        /// rewrites it.
        /// </summary>
        [JsonProperty("tenantId")]
        public string TenantId { get; internal set; }

        [JsonProperty("userIdentities")]
        public ApplicationUserIdentity[] UserIdentities { get; internal set; }
    }    
}
