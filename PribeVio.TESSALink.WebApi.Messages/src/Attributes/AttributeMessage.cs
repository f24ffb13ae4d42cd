/*
 * Shared attribute fields, inherited by the attribute input message.
 */
using System.ComponentModel.DataAnnotations;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Attributes;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Attributes
{
    public abstract class AttributeMessage<T> : Message<T>, IAttributeMessage
    {
        /// <summary>
        /// Required never fails on a non-nullable enum, so an absent dataType becomes the enum's
        /// default value.
        /// </summary>
        [Required]
        [JsonProperty("dataType")]
        public AttributeDataType DataType { get; set; }
        [Required]
        [StringLength(100)]
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
