/*
 * Request body that sends client credentials, audience, scope, grant type, and a username with
 * password under snake_case JSON names. The setters are internal, so values are filled only inside
 * this assembly.
 */
using Newtonsoft.Json;

namespace PribeVio.Ignite.AuthenticationProviders.Auth0.Model
{
    public class LoginRequestMessage
    {
        [JsonProperty("audience")]
        public string Audience {get; internal set;}

        [JsonProperty("client_id")]
        public string ClientId {get; internal set;}

        [JsonProperty("client_secret")]
        public string ClientSecret {get; internal set;}

        [JsonProperty("grant_type")]
        public string GrantType {get; internal set;}

        [JsonProperty("password")]
        public string Password {get; internal set;}

        [JsonProperty("scope")]
        public string Scope {get; internal set;}

        [JsonProperty("username")]
        public string Username {get; internal set;}
    }
}
