using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.LolerReport
{
    /// <summary>
    /// Asset row of a discrepancy report. It does not derive from ValueObject. The JSON key
    /// taskDiscription is spelled this way, and the template looks up that exact key.
    /// </summary>
    public class DiscrepancyReportModel
    {
        /// <summary>
        /// Asset Description
        /// </summary>
        [JsonProperty("assetDescription")]
        public string AssetDescription { get; set; }

        /// <summary>
        /// Asset Location
        /// </summary>
        [JsonProperty("assetLocation")]
        public string AssetLocation { get; set; }

        /// <summary>
        /// Asset Number
        /// </summary>
        [JsonProperty("assetNumber")]
        public string AssetNumber { get; set; }

        /// <summary>
        /// Report Attachment
        /// </summary>
        [JsonProperty("attachment")]
        public string Attachment { get; set; }

        /// <summary>
        /// Asset Comments
        /// </summary>
        [JsonProperty("comments")]
        public string Comments { get; set; }

        /// <summary>
        /// Asset Task Description
        /// </summary>
        [JsonProperty("taskDiscription")]
        public string TaskDiscription { get; set; }


    }
}
