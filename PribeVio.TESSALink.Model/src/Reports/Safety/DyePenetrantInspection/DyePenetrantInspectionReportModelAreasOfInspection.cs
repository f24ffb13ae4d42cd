/*
 * Holds the free-text description of which areas a dye penetrant form covers, written to JSON
 * under the key areasOfInspection.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.DyePenetrantInspection
{
    public class DyePenetrantInspectionReportModelAreasOfInspection
        : PribeVio.Ignite.ValueObject
    {
        /// <summary>
        /// Areas of Inspection Description
        /// </summary>
        [JsonProperty("areasOfInspection")]
        public string AreasOfInspection { get; set; }
    }


}
