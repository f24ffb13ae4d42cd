using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Dashboard
{
    /// <summary>
    /// Dashboard counts of a tenant: scheduled assets due, overdue and in total, and forms plus
    /// workflows in progress and in total.
    /// </summary>
    public class AssetTrends
    {
        [JsonProperty("assetsDue")]
        public int AssetsDue { get; set; }

        [JsonProperty("assetsOverdue")]
        public int AssetsOverdue { get; set; }

        [JsonProperty("assetsTotal")]
        public int AssetsTotal { get; set; }

        [JsonProperty("inProgressJobs")]
        public int InProgressJobs { get; set; }

        [JsonProperty("jobsTotal")]
        public int JobsTotal { get; set; }
    }
}
