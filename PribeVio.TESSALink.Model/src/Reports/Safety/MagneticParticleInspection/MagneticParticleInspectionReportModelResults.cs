/*
 * Holds the outcome text and the reference photograph description for a magnetic particle
 * inspection, written as the keys results and referencePhotograph inside whichever object holds
 * it.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.MagneticParticleInspection
{
    public class MagneticParticleInspectionReportModelResults
        : PribeVio.Ignite.ValueObject
    {
        /// <summary>
        /// Reference Photograph Description
        /// </summary>
        [JsonProperty("referencePhotograph")]
        public string ReferencePhotograph { get; set; }

        /// <summary>
        /// Results Description
        /// </summary>
        [JsonProperty("results")]
        public string Results { get; set; }
    }
}
