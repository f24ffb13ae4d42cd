/*
 * Input naming the assets by id and the single eco circle that receives them.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Assets
{
    public class AddToEcoCircleInputMessage : Ignite.Messages.IInputMessage
    {
        [JsonProperty("assetIds")]
        public string[] AssetIds { get; set; }

        [JsonProperty("ecoCircleId")]
        public string EcoCircleId { get; set; }
    }
}
