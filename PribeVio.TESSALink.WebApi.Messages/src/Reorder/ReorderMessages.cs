/*
 * JSON request and response shapes for reorders: a shared generic base carries the fields and
 * their DataAnnotations limits, the input type adds a list of asset ids, and the output type
 * exposes the resolved asset and contact and converts itself into a domain Reorder.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Reorders;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Reorder
{
    public class ReorderInputMessage : ReorderMessage<ReorderInputMessage>, IReorderInputMessage
    {
        /// <summary>
        /// Sent alongside the base's required single AssetId; nothing in this class ties the two
        /// together.
        /// </summary>
        [JsonProperty("assetIds")]
        public string[] AssetIds { get; set; }
    }

    public abstract class ReorderMessage<T> : Message<T>, IReorderMessage
    {
        /// <summary>
        /// Never read from or written to JSON, so clients identify the asset only by AssetId.
        /// </summary>
        [JsonIgnore]
        public ReorderAsset Asset { get; set; }

        [Required]
        [JsonProperty("assetId")]
        [ReferencedDomainEntity(typeof(Asset))]
        public string AssetId { get; set; }

        [JsonIgnore]
        public IdNameValueObject Contact { get; set; }

        [Required]
        [JsonProperty("contactId")]
        public string ContactId { get; set; }

        [JsonProperty("includeAttributes")]
        public bool IncludeAttributes { get; set; }

        [StringLength(250)]
        [JsonProperty("notes")]
        public string Notes { get; set; }

        [JsonProperty("onlineMode")]
        public bool OnlineMode { get; set; }

        /// <summary>
        /// Required rejects null, empty and whitespace-only values; StringLength caps it at 50
        /// characters, so a 51-character order number fails.
        /// </summary>
        [Required]
        [StringLength(50)]
        [JsonProperty("orderNumber")]
        public string OrderNumber { get; set; }

        [Required]
        [JsonProperty("quantity")]
        public int Quantity { get; set; }

        [JsonProperty("receivedByTenant")]
        public string ReceivedByTenant { get; set; }

        [JsonProperty("receivedQuantity")]
        public int ReceivedQuantity { get; set; }

        [Required]
        [JsonProperty("sentReceived")]
        public ReorderSentReceivedType SentReceived { get; set; }

        [Required]
        [JsonProperty("status")]
        public ReorderStatusType Status { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }
    }

    public class ReorderOutputMessage : ReorderMessage<ReorderOutputMessage>, IReorderOutputMessage
    {
        /// <summary>
        /// Hides the base Asset with new, so a value set through a ReorderMessage or interface
        /// reference lands in the ignored base property, not in this serialized one.
        /// </summary>
        [JsonProperty("asset")]
        public new ReorderAsset Asset { get; set; }

        [JsonProperty("contact")]
        public new IdNameValueObject Contact { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("tenantName")]
        public string TenantName { get; set; }

        /// <summary>
        /// CreateNew builds from the tenant and this message, then Id, Asset and Contact are
        /// overwritten with this type's values, so the hiding properties, not the base ones, reach
        /// the domain object.
        /// </summary>
        public PribeVio.TESSALink.Model.Reorders.Reorder ToReorder()
        {
            PribeVio.TESSALink.Model.Reorders.Reorder reorder = PribeVio.TESSALink.Model.Reorders.Reorder.CreateNew(TenantId, this);
            reorder.Id = Id;
            reorder.Asset = Asset;
            reorder.Contact = Contact;
            return reorder;
        }
    }
}
