/*
 * Shared attachment-label fields and their validation, inherited by both the input and output
 * label messages.
 */
using System.ComponentModel.DataAnnotations;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.AttachmentLabels;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.AttachmentLabels
{
    public abstract class AttachmentLabelMessage<T> : Message<T>, IAttachmentLabelMessage
    {
        /// <summary>
        /// Required cannot fail on a non-nullable bool, so a flag missing from the JSON arrives as
        /// false and still validates.
        /// </summary>
        [Required]
        [JsonProperty("isForAsset")]
        public bool IsForAsset { get; set; }
        [Required]
        [JsonProperty("isForForm")]
        public bool IsForForm { get; set; }
        [Required]
        [JsonProperty("isSync")]
        public bool IsSync { get; set; }
        /// <summary>
        /// A null, empty or whitespace-only name fails Required, and a name of 51 or more
        /// characters fails StringLength.
        /// </summary>
        [Required]
        [StringLength(50)]
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
