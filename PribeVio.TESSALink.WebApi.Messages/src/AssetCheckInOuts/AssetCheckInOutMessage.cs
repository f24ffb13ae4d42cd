using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.AssetCheckInOuts
{
    /// <summary>
    /// Check-in/out fields shared by input and output. The asset, date, operation, performer and
    /// tenant are required, as on the domain record; the checker is optional.
    /// </summary>
    public abstract class AssetCheckInOutMessage<T> : Message<T>, IAssetCheckInOutMessage
    {
        [Required]
        [JsonProperty("assetId")]
        public string AssetId { get; set; }

        [JsonProperty("checkedBy")]
        public IdNameValueObject CheckedBy { get; set; }

        [Required]
        [JsonProperty("operationDate")]
        public DateTime OperationDate { get; set; }

        [Required]
        [JsonProperty("operationType")]
        public AssetCheckOperationType OperationType { get; set; }

        [Required]
        [JsonProperty("performedBy")]
        public IdNameValueObject PerformedBy { get; set; }

        [Required]
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }
    }
}
