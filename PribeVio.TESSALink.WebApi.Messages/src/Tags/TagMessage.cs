using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.Tags
{
    /// <summary>
    /// Represents an input message used for creating and updating tag.
    /// </summary>
    public abstract class TagMessage<T> : Message<T>, ITagMessage
        where T : Message<T>
    {
        /// <summary>
        /// Gets or sets the name of the tag.
        /// </summary>
        [Required]
        [StringLength(100)]
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
