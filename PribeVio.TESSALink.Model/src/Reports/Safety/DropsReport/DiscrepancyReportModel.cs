/*
 * One row of a discrepancy table: the asset's description, location and number copied from the
 * asset, plus the attachment, notes and field description of one flagged form field.
 */
namespace PribeVio.TESSALink.Model.Reports.Safety.DropsReport
{
    using PribeVio.Ignite.Jobs.Reporting;

    using Newtonsoft.Json;

    public class DiscrepancyReportModel 
    {
        #region Public Properties

        [JsonProperty(PropertyName = "assetDescription")]
        public string AssetDescription { get; set; }

        [JsonProperty(PropertyName = "assetLocation")]
        public string AssetLocation { get; set; }

        [JsonProperty(PropertyName = "assetNumber")]
        public string AssetNumber { get; set; }

        [JsonProperty(PropertyName = "attachment")]
        public string Attachment { get; set; }

        [JsonProperty(PropertyName = "comments")]
        public string Comments { get; set; }

        /// <summary>
        /// Rows are built in the DiscrepancyReport getters of DropsReportModel and
        /// LolerReportModel, which copy the field's FieldDescription into this property.
        /// </summary>
        [JsonProperty(PropertyName = "taskDiscription")]
        public string TaskDiscription { get; set; }

        #endregion Public Properties
    }
}
