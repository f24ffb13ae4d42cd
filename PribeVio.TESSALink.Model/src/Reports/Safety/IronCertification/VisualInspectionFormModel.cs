using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.IronCertification
{
    /// <summary>
    /// Visual inspection section. Its fields match those of AssemblyDisassemblyModel one for one,
    /// keys included.
    /// </summary>
    public class VisualInspectionFormModel : PribeVio.Ignite.ValueObject
    {
        /// <summary>
        /// Comments
        /// </summary>
        [JsonProperty("comments")]
        public string Comments { get; set; }

        /// <summary>
        /// Inspected By
        /// </summary>
        [JsonProperty("inspectedBy")]
        public string InspectedBy { get; set; }

        /// <summary>
        /// No Go Gauge Info
        /// </summary>
        [JsonProperty("noGoGaugeInfo")]
        public string NoGoGaugeInfo { get; set; }

        /// <summary>
        /// Report Name / Asset Number
        /// </summary>
        [JsonProperty("reportName")]
        public string ReportName { get; set; }

        /// <summary>
        /// Result
        /// </summary>
        [JsonProperty("result")]
        public string Result { get; set; }

        /// <summary>
        /// Inspection Date
        /// </summary>
        [JsonProperty("testDate")]
        public string TestDate { get; set; }
    }
}
