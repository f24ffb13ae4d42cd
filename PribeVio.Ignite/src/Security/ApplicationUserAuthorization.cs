/*
 * JSON holder for a user's permission strings, mapped to the "permissions" field.
 */
using Newtonsoft.Json;

namespace PribeVio.Ignite.Security
{
    public class ApplicationUserAuthorization
    {
        [JsonProperty("permissions")]
        public string[] Permissions { get; set; }
    }
}
