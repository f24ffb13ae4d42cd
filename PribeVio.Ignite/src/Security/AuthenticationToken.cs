/*
 * Token data mapped to the snake_case JSON fields access_token, id_token and token_type, plus a
 * claims collection. The constructor is private, so code outside the class cannot create instances
 * with new.
 */
using System.Collections.Generic;
using System.Security.Claims;
using Newtonsoft.Json;

namespace PribeVio.Ignite.Security
{
    public class AuthenticationToken
    {
        private AuthenticationToken()
        {
        }

        [JsonProperty("access_token")]
        public string AccessToken { get; internal set; }

        [JsonProperty("claims")] 
        public IEnumerable<Claim> Claims { get; set; }
        
        [JsonProperty("id_token")]
        public string TokenId { get; internal set; }

        [JsonProperty("token_type")]
        public TokenType TokenType { get; internal set; }
    }
}
