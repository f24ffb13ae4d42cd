using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.Reports.Safety.DyePenetrantInspection
{
    /// <summary>
    /// Penetrant consumable. It has the same keys as the cleaner and developer classes.
    /// </summary>
    public class DyePenetrantInspectionReportModelPenetrant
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
        /// Dye Penetrant Type
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
