using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.Reports.Safety.DyePenetrantInspection
{
    /// <summary>
    /// Cleaner consumable used in a dye penetrant inspection. It has the same keys as the developer
    /// and penetrant classes.
    /// </summary>
    public class DyePenetrantInspectionReportModelCleaner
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
        /// Dye Penetrant Cleaner Type
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
