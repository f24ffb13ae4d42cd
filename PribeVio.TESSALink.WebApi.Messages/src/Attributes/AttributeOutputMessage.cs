/*
 * Response shape for an attribute, adding its stored id and tenant; ToAttribute rebuilds the
 * domain attribute from these fields.
 */
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Attributes;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Attributes
{
    public class AttributeOutputMessage : AttributeMessage<AttributeOutputMessage>, IAttributeOutputMessage
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        /// <summary>
        /// Rebuilds the domain attribute and keeps the stored id.
        /// </summary>
        public Model.Attributes.Attribute ToAttribute()
        {
            var attribute = Model.Attributes.Attribute.CreateNew(this);
            // Set after CreateNew so the rebuilt attribute carries this message's id rather than
            // whatever CreateNew gives it.
            attribute.Id = Id;
            return attribute;
        }
    }
}
