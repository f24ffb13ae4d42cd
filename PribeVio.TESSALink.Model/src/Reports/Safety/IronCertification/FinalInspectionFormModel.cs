using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.IronCertification
{
    /// <summary>
    /// Final inspection section of an iron certification asset. Unlike the other sections it does
    /// not derive from ValueObject. Its ReportName setter is internal, so only code in this
    /// assembly can fill it, while JSON deserialization through the attribute still can.
    /// </summary>
    public class FinalInspectionFormModel
    {
        /// <summary>
        /// Completed Date
        /// </summary>
        [JsonProperty("completedDate")]
        public string CompletedDate { get; set; }

        /// <summary>
        /// Performed By
        /// </summary>
        [JsonProperty("performedBy")]
        public string PerformedBy { get; set; }


        /// <summary>
        /// Report Name / Asset Number
        /// </summary>
        [JsonProperty("reportName")]
        public string ReportName { get; internal set; }

        /// <summary>
        /// Result
        /// </summary>
        [JsonProperty("result")]
        public string Result { get; set; }

        /// <summary>
        /// Signature
        /// </summary>
        [JsonProperty("signature")]
        public string Signature { get; set; }
    }
}
