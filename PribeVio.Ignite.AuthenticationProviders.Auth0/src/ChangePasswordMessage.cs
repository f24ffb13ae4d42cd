/*
 * Carries a new password as its single "password" field, which only the constructor sets.
 */
using Newtonsoft.Json;

namespace PribeVio.Ignite.AuthenticationProviders.Auth0.Model
{
    public class ChangePasswordMessage
    {
        public ChangePasswordMessage(string password)
        {
            this.Password = password;
        }

        [JsonProperty("password")]
        public string Password { get; private set; }
    }
}
