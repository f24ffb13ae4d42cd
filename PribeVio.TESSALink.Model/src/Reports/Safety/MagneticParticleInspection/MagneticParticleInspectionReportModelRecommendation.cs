/*
 * Wraps the recommendation text for a magnetic particle inspection in its own object, written to
 * JSON under the key recommendation.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.MagneticParticleInspection
{
    public class MagneticParticleInspectionReportModelRecommendation
        : PribeVio.Ignite.ValueObject
    {
        /// <summary>
        /// Recommendation Description
        /// </summary>
        [JsonProperty("recommendation")]
        public string Recommendation { get; set; }
    }
}
