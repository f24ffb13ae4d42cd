using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Roles
{
    /// <summary>
    /// Represents an input/output message for the role.
    /// </summary>
    public class RoleOutputMessage : RoleMessage<RoleOutputMessage>, IRoleOutputMessage
    {
        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
