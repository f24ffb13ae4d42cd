/*
 * Carries one hose string's data as a JSON message, mapping each property to a fixed camelCase
 * key; only LocationId and TenantId carry Required, so data-annotation validation rejects a
 * message that lacks either.
 */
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

        [JsonProperty("currentOperationStatus")]
        public HoseStringOperationStatus CurrentOperationStatus { get; set; }

        /// <summary>
        /// Location is optional even though LocationId is required, so a message may name its
        /// location by id alone.
        /// </summary>
        [JsonProperty("location")]
        public IdNameValueObject Location { get; set; }

        [Required]
        [JsonProperty("locationId")]
        public string LocationId { get; set; }

        /// <summary>
        /// Times stay as strings; this type does no parsing or format check on them.
        /// </summary>
        [JsonProperty("operationCurrentTime")]
        public string OperationCurrentTime { get; set; }

        [JsonProperty("operations")]
        public HoseStringOperation[] Operations { get; set; }

        [JsonProperty("operationTotalTime")]
        public string OperationTotalTime { get; set; }

        [Required]
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }
    }
}
