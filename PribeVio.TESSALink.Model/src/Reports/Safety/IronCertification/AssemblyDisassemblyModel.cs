using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.IronCertification
{
    /// <summary>
    /// Assembly and disassembly section of an iron certification asset. Its JSON keys match those
    /// of the other section forms, so the template can read them the same way.
    /// </summary>
    public class AssemblyDisassemblyModel : PribeVio.Ignite.ValueObject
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
        /// Test Date
        /// </summary>
        [JsonProperty("testDate")]
        public string TestDate { get; set; }
    }
}
