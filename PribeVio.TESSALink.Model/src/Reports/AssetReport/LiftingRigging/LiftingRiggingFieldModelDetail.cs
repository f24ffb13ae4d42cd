/*
 * Holds one field of a lifting and rigging form section as four JSON-mapped strings: the field's
 * description, an image, notes and a result, all kept as text with no parsing.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.AssetReport.LiftingRigging
{
    public class LiftingRiggingFieldModelDetail : ValueObject
    {
        #region  Public Properties

        [JsonProperty(PropertyName = "fieldDescription")]
        public string FieldDescription { get; set; }

        [JsonProperty(PropertyName = "image")]
        public string Image { get; set; }

        [JsonProperty(PropertyName = "notes")]
        public string Notes { get; set; }

        [JsonProperty(PropertyName = "result")]
        public string Result { get; set; }

        #endregion
    }
}
