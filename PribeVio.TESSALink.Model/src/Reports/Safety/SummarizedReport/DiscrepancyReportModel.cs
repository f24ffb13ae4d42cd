/*
 * Holds one row of the discrepancy table, which SummarizedReportModel.DiscrepancyReport fills for
 * each failing pass/fail field of each failing asset.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.SummarizedReport
{
    public class DiscrepancyReportModel
    {
        [JsonProperty("assetDescription")]
        public string AssetDescription { get; set; }
        [JsonProperty("assetLocation")]
        public string AssetLocation { get; set; }
        [JsonProperty("assetNumber")]
        public string AssetNumber { get; set; }
        /// <summary>
        /// The producer substitutes an empty string when the source field has no attachment.
        /// </summary>
        [JsonProperty("attachment")]
        public string Attachment { get; set; }
        [JsonProperty("comments")]
        public string Comments { get; set; }
        [JsonProperty("taskDiscription")]
        public string TaskDiscription { get; set; }
    }
}
