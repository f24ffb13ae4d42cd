using PribeVio.TESSALink.Model.Tags;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Tags
{
    /// <summary>
    /// Represents an output message for the tag.
    /// </summary>
    public class TagOutputMessage : TagMessage<TagOutputMessage>, ITagOutputMessage
    {
        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        /// <summary>
        /// Returns a <see cref="Tag"/> instance from the object being called.
        /// </summary>
        public Tag ToTag()
        {
            // The tag is built from this message, whose Name is required and limited to 100
            // characters.
            Tag tag = Tag.CreateNew(this);
            // Set after CreateNew so the message's Id always prevails.
            tag.Id = Id;
            return tag;
        }
    }
}
