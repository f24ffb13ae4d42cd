/*
 * Top-level model of the test pressure report. It holds the header and footer images, the date,
 * the tenant and user names, the page numbering flags and the asset array, where each asset
 * carries its own form details.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Reports.Mirivik;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Mirivik
{
    public class MirivikTestPressureReportModel : ValueObject
    {
        /// <summary>
        /// The noDataFound flag below is computed from this array and has no setter, so Newtonsoft
        /// writes it out but ignores it when reading.
        /// </summary>
        [JsonProperty("assetList")]
        public MirivikTestPressureModelAsset[] AssetList { get; set; }
        [JsonProperty("footerImage")]
        public string FooterImage { get; set; }
        [JsonProperty("headerImage")]
        public string HeaderImage { get; set; }
        /// <summary>
        /// A null or empty AssetList marks the report as having no data.
        /// </summary>
        [JsonProperty("noDataFound")]
        public bool NoDataFound { get => AssetList == null || AssetList.Length == 0; }
        [JsonProperty("reportDate")]
        public string ReportDate { get; set; }
        [JsonProperty("showPageNumber")]
        public bool ShowPageNumber { get; set; }
        [JsonProperty("showTotalPages")]
        public bool ShowTotalPages { get; set; }
        [JsonProperty("tenantName")]
        public string TenantName { get; set; }
        [JsonProperty("userName")]
        public string UserName { get; set; }
    }
}
