using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Dashboard
{
    /// <summary>
    /// The dashboard feed of a tenant's assets by month: created, expiring and scrapped.
    /// </summary>
    public class AssetFeed : IAssetFeed
    {
        [JsonProperty("assets")]
        public AssetFeedItem[] Assets { get; set; }

        [JsonProperty("expiredAssets")]
        public AssetFeedItem[] ExpiredAssets { get; set; }

        [JsonProperty("scrappedAssets")]
        public AssetFeedItem[] ScrappedAssets { get; set; }
    }
}
