using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.Reports.Safety.DyePenetrantInspection
{
    /// <summary>
    /// Developer consumable. It has the same batchNo, expDate and type keys as the cleaner and
    /// penetrant classes.
    /// </summary>
    public class DyePenetrantInspectionReportModelDeveloper
        : PribeVio.Ignite.ValueObject
    {

        /// <summary>
        /// Batch Number
        /// </summary>
        [JsonProperty("batchNo")]
        public string BatchNo { get; set; }

        /// <summary>
        /// Expiration Date of Batch Number
        /// </summary>
        [JsonProperty("expDate")]
        public string ExpDate { get; set; }

        /// <summary>
        /// Dye Penetrant Develpoment Type
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
