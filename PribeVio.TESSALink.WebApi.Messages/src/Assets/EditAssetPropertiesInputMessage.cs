/*
 * Pairs a set of asset ids with one BasicAssetProperties value bound to the JSON key "asset";
 * neither member carries a validation attribute.
 */
using PribeVio.TESSALink.Model.Assets;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Assets
{
    public class EditAssetPropertiesInputMessage
    {
        [JsonProperty("assetIds")]
        public string[] AssetIds { get; set; }
        [JsonProperty("asset")]
        public TESSALink.Model.Assets.BasicAssetProperties basicAssetProperties { get; set; }
    }
}
