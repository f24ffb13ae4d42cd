/*
 * User details read from or written to JSON with Newtonsoft.Json. The provider user id and the
 * admin flag are marked JsonIgnore, so they never appear in serialized output and must be set in
 * code.
 */
using Newtonsoft.Json;

namespace PribeVio.Ignite.Security
{
    public class ApplicationUserMetadata : IApplicationUserMetadata
    {
        [JsonIgnore]
        public string AuthenticationProviderUserId { get; internal set; }

        [JsonProperty("authorization")]
        public ApplicationUserAuthorization Authorization { get; internal set; }

        [JsonProperty("email")]
        public string Email { get; internal set; }

        [JsonIgnore]
        public bool IsAdmin { get; internal set; }

        [JsonProperty("isGovUser")]
        public bool IsGovUser { get; internal set; }

        [JsonProperty("name")]
        public string Name { get; internal set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; internal set; }

        [JsonProperty("userIdentities")]
        public ApplicationUserIdentity[] UserIdentities { get; set; }

        /// <summary>
        /// Builds metadata named System in which only the name, tenant, provider id and gov flag
        /// are set; Authorization, Email and UserIdentities stay null and IsAdmin stays false.
        /// </summary>
        public static ApplicationUserMetadata CreateSystemMetadata(string tenantId, bool isGovUser = false)
        {
            return new ApplicationUserMetadata { Name = "System", TenantId = tenantId, AuthenticationProviderUserId = "System", IsGovUser = isGovUser };
        }
    }
}
