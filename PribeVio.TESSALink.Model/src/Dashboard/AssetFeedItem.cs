using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Dashboard
{
    /// <summary>
    /// One month of a dashboard feed: the month as shown ("MMM yyyy") and how many assets fall in
    /// it.
    /// </summary>
    public class AssetFeedItem
    {
        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("date")]
        public string Date { get; set; }
    }
}
