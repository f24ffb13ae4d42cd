using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.HoseStrings;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.HoseStrings
{
    /// <summary>
    /// Hose string fields: assets, location and operations, for one tenant.
    /// </summary>
    public class HoseStringMessage<T> : Message<T>, IHoseStringMessage
    {
        [JsonProperty("assetIds")]
        public string[] AssetIds { get; set; }

        [JsonProperty("assets")]
        public Asset[] Assets { get; set; }

        /// <summary>
        /// Has no setter, so the value is only written out and never read from JSON.
        /// </summary>
        [JsonProperty("currentOperationStatus")]
        public HoseStringOperationStatus CurrentOperationStatus { get; }

        [JsonProperty("location")]
        public IdNameValueObject Location { get; set; }

        [Required]
        [JsonProperty("locationId")]
        public string LocationId { get; set; }

        /// <summary>
        /// Also get-only, so it is read-only over JSON.
        /// </summary>
        [JsonProperty("operationCurrentTime")]
        public string OperationCurrentTime { get; }

        [JsonProperty("operations")]
        public HoseStringOperation[] Operations { get; set; }

        [JsonProperty("operationTotalTime")]
        public string OperationTotalTime { get; }

        [Required]
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }
    }
}
