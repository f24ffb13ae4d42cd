/*
 * Models one row of a crew pickup page for Newtonsoft.Json; CrewPickupReportModelForm carries
 * these rows in its array.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.DrameTor
{
    /// <summary>
    /// One pickup row; the inspection checks are nullable so an unset check stays distinct from
    /// false.
    /// </summary>
    public class CrewPickupSpecificForm : PribeVio.Ignite.ValueObject
    {
        /// <summary>
        /// The explicit null initializer matches the default of bool?, so a check missing from the
        /// JSON stays null.
        /// </summary>
        [JsonProperty("asyDis")]
        public bool? ASYDIS { get; set; } = null;
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("final")]
        public bool? Final { get; set; } = null;
        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }
        /// <summary>
        /// Part and serial numbers are free strings with no format or uniqueness check here.
        /// </summary>
        [JsonProperty("partNumber")]
        public string PartNumber { get; set; }
        [JsonProperty("pt")]
        public bool? PT { get; set; } = null;
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }
        [JsonProperty("ut")]
        public bool? UT { get; set; } = null;
        [JsonProperty("vis")]
        public bool? VIS { get; set; } = null;
    }
}
