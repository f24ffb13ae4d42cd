/*
 * One asset row of the inventory progress report: identification and location strings,
 * CommentsFromFails, and five result columns, DA, Final, PT, UT and VI.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.DrameTor
{
    public class InventoryProgressSpecificForm : PribeVio.Ignite.ValueObject
    {
        [JsonProperty("assetDescription")]
        public string AssetDescription { get; set; }
        [JsonProperty("assetNumber")]
        public string AssetNumber { get; set; }
        [JsonProperty("commentsFromFails")]
        public string CommentsFromFails { get; set; }
        [JsonProperty("location")]
        public string Location { get; set; }
        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }
        /// <summary>
        /// The five result columns start as "N/A", so a row whose JSON omits one still shows N/A.
        /// An explicit JSON null overwrites the default with null.
        /// </summary>
        [JsonProperty("da")]
        public string DA { get; set; } = "N/A";
        [JsonProperty("final")]
        public string Final { get; set; } = "N/A";
        [JsonProperty("pt")]
        public string PT { get; set; } = "N/A";
        [JsonProperty("ut")]
        public string UT { get; set; } = "N/A";
        [JsonProperty("vi")]
        public string VI { get; set; } = "N/A";
    }
}
