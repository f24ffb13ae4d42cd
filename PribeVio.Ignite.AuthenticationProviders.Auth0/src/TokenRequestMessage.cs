/*
 * Request body for a client token: audience, client id, secret and grant type. Only ClientId has
 * an internal setter; the others are public.
 */
using Newtonsoft.Json;

namespace PribeVio.Ignite.AuthenticationProviders.Auth0.Model
{
    public class TokenRequestMessage
    {
        [JsonProperty("audience")]
        public string Audience {get; set;}

        [JsonProperty("client_id")]
        public string ClientId {get; internal set;}

        [JsonProperty("client_secret")]
        public string ClientSecrect {get; set;}

        [JsonProperty("grant_type")]
        public string GrantType {get; set;}
    }
}
