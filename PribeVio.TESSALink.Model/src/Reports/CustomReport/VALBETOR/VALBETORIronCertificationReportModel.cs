/*
 * Top-level iron certification report: the AssetList array plus header and footer images and
 * page-numbering switches.
 */
using Newtonsoft.Json;
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.VALBETOR
{
    public class VALBETORIronCertificationReportModel : ValueObject
    {
        [JsonProperty("assetList")]
        public VALBETORIronCertificationReportAssetModel[] AssetList { get; set; }
        [JsonProperty("footerImage")]
        public string FooterImage { get; set; }
        [JsonProperty("headerImage")]
        public string HeaderImage { get; set; }
        /// <summary>
        /// Derived, never stored: a null AssetList gives true, zero assets gives true, and one or
        /// more gives false. It is written to JSON, but with no setter an incoming value has no
        /// effect.
        /// </summary>
        [JsonProperty("noDataFound")]
        public bool NoDataFound
        {
            get { return AssetList == null || AssetList.Length == 0; }
        }
        [JsonProperty("showPageNumber")]
        public bool ShowPageNumber { get; set; }
        [JsonProperty("showTotalPages")]
        public bool ShowTotalPages { get; set; }
    }
}
