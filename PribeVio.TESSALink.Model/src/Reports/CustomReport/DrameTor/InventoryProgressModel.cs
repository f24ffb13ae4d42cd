/*
 * Top-level inventory progress report: images, page-numbering switches and an array of
 * InventoryProgressModelForm entries.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.DrameTor
{
    public class InventoryProgressModel : PribeVio.Ignite.ValueObject
    {
        [JsonProperty("footerImage")]
        public string FooterImage { get; set; }
        [JsonProperty("headerImage")]
        public string HeaderImage { get; set; }
        [JsonProperty("inventoryProgressModelForm")]
        public InventoryProgressModelForm[] InventoryProgressModelForm { get; set; }
        /// <summary>
        /// True for a null or zero-length array and false once one form exists. It is computed on
        /// every read and has no setter, so a value in incoming JSON cannot set it.
        /// </summary>
        [JsonProperty("noDataFound")]
        public bool NoDataFound => InventoryProgressModelForm == null || InventoryProgressModelForm.Length == 0;
        [JsonProperty("showPageNumber")]
        public bool ShowPageNumber { get; set; }
        [JsonProperty("showTotalPages")]
        public bool ShowTotalPages { get; set; }
    }
}
