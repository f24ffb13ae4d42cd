/*
 * One inventory progress entry, keyed by order and owner. It holds a report date, free-text
 * comments, a LastPage flag and the array of InventoryProgressSpecificForm rows for the assets
 * listed under that entry.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.DrameTor
{
    public class InventoryProgressModelForm : PribeVio.Ignite.ValueObject
    {
        [JsonProperty("comments")]
        public string Comments { get; set; }
        [JsonProperty("inventoryProgressSpecificForm")]
        public InventoryProgressSpecificForm[] InventoryProgressSpecificForm { get; set; }
        [JsonProperty("lastPage")]
        public bool LastPage { get; set; }
        [JsonProperty("order")]
        public string Order { get; set; }
        [JsonProperty("owner")]
        public string Owner { get; set; }
        [JsonProperty("reportDate")]
        public string ReportDate { get; set; }
    }
}
