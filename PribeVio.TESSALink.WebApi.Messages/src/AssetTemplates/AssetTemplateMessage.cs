/*
 * Describes an asset template as a JSON message: its attachments, attributes, schedules, diagram,
 * image, description, model and part numbers, and tag associations. Data-annotation limits apply
 * when the message is validated. Manufacturer, ManufacturerId, TagNames and Tags carry
 * [JsonIgnore], so Newtonsoft never reads or writes them. Derived output messages re-declare some
 * of these with `new` to put them on the wire.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.Tags;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.AssetTemplates
{
    public class AssetTemplateMessage<T> : Message<T>, IAssetTemplateMessage
        where T : IAssetTemplateMessage
    {
        [JsonProperty("attachments")]
        public Attachment[] Attachments { get; set; }

        [JsonProperty("attributes")]
        public AssetTemplateAttribute[] Attributes { get; set; }

        /// <summary>
        /// Required and capped at 250 characters, so null, empty or longer descriptions fail
        /// validation.
        /// </summary>
        [Required, StringLength(250)]
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("diagram")]
        public Attachment Diagram { get; set; }

        [JsonProperty("image")]
        public Attachment Image { get; set; }

        [JsonProperty("isMasterTemplate")]
        public bool IsMasterTemplate { get; set; }

        [JsonIgnore]
        public IdNameValueObject Manufacturer { get; set; }

        [JsonIgnore]
        public string ManufacturerId { get; set; }

        [StringLength(75)]
        [JsonProperty("modelNumber")]
        public string ModelNumber { get; set; }

        [StringLength(100)]
        [JsonProperty("partNumber")]
        public string PartNumber { get; set; }

        [JsonProperty("schedules")]
        public AssetTemplateSchedule[] Schedules { get; set; }

        /// <summary>
        /// [Required] rejects only null here, so an empty array still passes validation.
        /// </summary>
        [JsonProperty("tagIds")]
        [Required]
        public TagAssociation[] TagIds { get; set; }

        [JsonIgnore]
        public string TagNames { get; set; }

        [JsonIgnore]
        public IdNameValueObject[] Tags { get; set; }
    }
}
