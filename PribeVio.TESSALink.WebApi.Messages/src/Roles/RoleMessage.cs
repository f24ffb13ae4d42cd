using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Roles
{
    /// <summary>
    /// Represents an input message for the role.
    /// </summary>
    public abstract class RoleMessage<T> : Message<T>, IRoleMessage
        where T : Message<T>
    {
        /// <summary>
        /// Gets or sets the role description.
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the role name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the permission identifiers.
        /// </summary>
        [JsonProperty("permissions")]
        public string[] Permissions { get; set; }
    }
}
