using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.DyePenetrantInspection
{
    /// <summary>
    /// Inspector block of a dye penetrant form. It has the same keys as the magnetic particle
    /// inspector.
    /// </summary>
    public class DyePenetrantInspectionReportModelInspector
        : PribeVio.Ignite.ValueObject
    {
        /// <summary>
        /// Inspector Date
        /// </summary>
        [JsonProperty("date")]
        public string Date { get; set; }

        /// <summary>
        /// Inspector Name
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Inspector Certifications
        /// </summary>
        [JsonProperty("quals")]
        public string Quals { get; set; }

        /// <summary>
        /// Inspector Signatur
        /// </summary>
        [JsonProperty("signature")]
        public string Signature { get; set; }
    }
}
