/*
 * Wraps the recommendation text for one dye penetrant form in its own object, so in JSON it sits
 * at recommendation.recommendation.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.DyePenetrantInspection
{
    public class DyePenetrantInspectionReportModelRecommendation
        : PribeVio.Ignite.ValueObject
    {
        /// <summary>
        /// Recommendation Description
        /// </summary>
        [JsonProperty("recommendation")]
        public string Recommendation { get; set; }
    }
}
