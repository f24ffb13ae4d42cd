/*
 * Holds the outcome text and the reference photograph description for one dye penetrant form;
 * because the form uses the key results, the outcome text sits at results.results in JSON.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.DyePenetrantInspection
{
    public class DyePenetrantInspectionReportModelResults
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
