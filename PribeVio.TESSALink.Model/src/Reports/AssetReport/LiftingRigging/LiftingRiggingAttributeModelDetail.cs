/*
 * Holds one attribute row of a lifting and rigging asset: its description, the data value as text,
 * and a unit under the short JSON key "uom".
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.AssetReport.LiftingRigging
{
    public class LiftingRiggingAttributeModelDetail : ValueObject
    {
        #region  Public Properties

        [JsonProperty(PropertyName = "data")]
        public string Data { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "uom")]
        public string UOM { get; set; }

        #endregion
    }
}
