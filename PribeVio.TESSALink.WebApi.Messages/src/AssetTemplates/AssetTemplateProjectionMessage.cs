/*
 * Projection of an asset template without attachments, attributes or schedules: description,
 * diagram, image, model and part numbers, and tag associations. Manufacturer, ManufacturerId,
 * TagNames and Tags are excluded from JSON, and AssetTemplateProjectionOutputMessage re-declares
 * some of them to expose them.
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
    public class AssetTemplateProjectionMessage<T> : Message<T>, IAssetTemplateProjectionMessage
        where T : IAssetTemplateProjectionMessage
    {
        /// <summary>
        /// Required and limited to 250 characters during validation.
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

        /// <summary>
        /// Only a null array fails [Required]; an empty one is accepted.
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
