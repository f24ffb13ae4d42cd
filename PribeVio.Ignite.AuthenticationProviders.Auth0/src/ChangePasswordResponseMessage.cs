/*
 * Holds the "ticket" string read from a password change response body.
 */
using Newtonsoft.Json;

namespace PribeVio.Ignite.AuthenticationProviders.Auth0.Model
{
    public class ChangePasswordResponseMessage
    {
        [JsonProperty("ticket")]
        public string Ticket { get; set; }
    }
}
