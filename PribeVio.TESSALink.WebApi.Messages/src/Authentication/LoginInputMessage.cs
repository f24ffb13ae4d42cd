/*
 * Login request and reply shapes. The reply's access_token, id_token and token_type keys match the
 * token response fields of OAuth 2.0 and OpenID Connect.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Authentication
{
    public class LoginInputMessage
    {
        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
    }

    public class LoginOutputMessage
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
        [JsonProperty("id_token")]
        public string IdToken { get; set; }
        [JsonProperty("token_type")]
        public string TokenType { get; set; }
    }
}
