/*
 * Input for saving a template from an asset. It takes the asset fields from
 * AssetMessage<AssetInputMessage> and adds location, owner, a number of at most 100 characters,
 * and a status log.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.WebApi.Messages.Assets;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.AssetTemplates
{
    public class SaveFromAssetInputMessage : AssetMessage<AssetInputMessage>, IAssetInputMessage
    {
        [JsonProperty("locationId")]
        public string LocationId { get; set; }

        /// <summary>
        /// Validation rejects values over 100 characters; null passes.
        /// </summary>
        [StringLength(100)]
        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("ownerId")]
        public string OwnerId { get; set; }

        [JsonProperty("statusLog")]
        public AssetStatus[] StatusLog { get; set; }
    }
}
