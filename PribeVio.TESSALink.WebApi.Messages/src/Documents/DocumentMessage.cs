/*
 * Shared document fields: a required current revision and description, with the revision history
 * optional.
 */
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Documents;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.Documents
{
    public abstract class DocumentMessage<T> : Message<T>, IDocumentMessage
    {
        [Required]
        [JsonProperty("currentRevision")]
        public DocumentRevision CurrentRevision { get; set; }
        /// <summary>
        /// Must contain a non-whitespace character to pass Required, and must be at most 250
        /// characters to pass StringLength.
        /// </summary>
        [Required]
        [StringLength(250)]
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("revisions")]
        public DocumentRevision[] Revisions { get; set; }
    }
}
