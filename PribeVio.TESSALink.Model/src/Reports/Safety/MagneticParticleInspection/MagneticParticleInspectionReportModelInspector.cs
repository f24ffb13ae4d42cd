using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.MagneticParticleInspection
{
    /// <summary>
    /// Inspector block of a magnetic particle report. Date and Signature are plain strings, so the
    /// renderer receives them exactly as the caller formatted them.
    /// </summary>
    public class MagneticParticleInspectionReportModelInspector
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
