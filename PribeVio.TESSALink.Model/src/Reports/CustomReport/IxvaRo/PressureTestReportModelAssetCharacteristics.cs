/*
 * Asset details for one pressure test entry: number, location, duty, inside diameter, overall
 * length and fittings A and B. All are strings, and no numeric parsing happens here.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.IxvaRo
{
    public class PressureTestReportModelAssetCharacteristics : PribeVio.Ignite.ValueObject
    {
        [JsonProperty("assetNumber")]
        public string AssetNumber { get; set; }
        [JsonProperty("duty")]
        public string Duty { get; set; }
        [JsonProperty("fittingA")]
        public string FittingA { get; set; }
        [JsonProperty("fittingB")]
        public string FittingB { get; set; }
        [JsonProperty("insideDia")]
        public string InsideDia { get; set; }
        [JsonProperty("lengthOA")]
        public string LengthOA { get; set; }
        [JsonProperty("location")]
        public string Location { get; set; }
    }
}
