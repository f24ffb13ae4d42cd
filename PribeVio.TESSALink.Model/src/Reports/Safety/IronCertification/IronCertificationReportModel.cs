using System.Collections.Generic;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.IronCertification
{
    /// <summary>
    /// Root object of an iron certification report, serialized for the renderer.
    /// </summary>
    public class IronCertificationReportModel : PribeVio.Ignite.ValueObject
    {
        /// <summary>
        /// Iron Certification Report Asset list
        /// </summary>
        [JsonProperty("assetList")]
        public IronCertificationReportAssetModel[] AssetList { get; set; }

        /// <summary>
        /// Header Image
        /// </summary>
        [JsonProperty("headerImage")]
        public string HeaderImage { get; set; }

        /// <summary>
        /// Check if Asset List is empty
        /// </summary>
        [JsonProperty("noDataFound")]
        public bool NoDataFound => AssetList == null || AssetList.Length == 0;

        /// <summary>
        /// Check to Show Page Number
        /// </summary>
        [JsonProperty("showPageNumber")]
        public bool ShowPageNumber { get; set; }

        /// <summary>
        /// Check to Show Total Pages
        /// </summary>
        [JsonProperty("showTotalPages")]
        public bool ShowTotalPages { get; set; }

    }
}
