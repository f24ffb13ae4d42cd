/*
 * Top-level pressure test report: header and footer images, page-numbering switches and an array
 * of PressureTestReportModelForm entries. NoDataFound is true when that array is null or empty.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.IxvaRo
{
    public class PressureTestReportModel : PribeVio.Ignite.ValueObject
    {

        [JsonProperty("footerImage")]
        public string FooterImage { get; set; }
        [JsonProperty("headerImage")]
        public string HeaderImage { get; set; }
        [JsonProperty("noDataFound")]
        public bool NoDataFound => PressureTestReportModelForm == null || PressureTestReportModelForm.Length == 0;
        /// <summary>
        /// Serialized under pressureTestReportModel, not pressureTestReportModelForm. Keep the
        /// attribute if renaming so existing JSON still binds.
        /// </summary>
        [JsonProperty("pressureTestReportModel")]
        public PressureTestReportModelForm[] PressureTestReportModelForm { get; set; }
        [JsonProperty("showPageNumber")]
        public bool ShowPageNumber { get; set; }
        [JsonProperty("showTotalPages")]
        public bool ShowTotalPages { get; set; }
    }
}
