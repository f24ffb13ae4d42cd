/*
 * Describes one linked login from a user's "identities" array: its connection and provider names,
 * whether it is social, and its user id.
 */
using Newtonsoft.Json;

namespace PribeVio.Ignite.AuthenticationProviders.Auth0.Model
{
    public class Auth0UserIdentity
    {
        [JsonProperty("connection")]
        public string Connection { get; set; }

        [JsonProperty("isSocial")]
        public bool IsSocial { get; set; }

        [JsonProperty("provider")]
        public string Provider { get; set; }

        [JsonProperty("user_id")]
        public string UserId { get; set; }
    }
}
