/*
 * Top-level model for the failed iron report: an array of FailedIronReportModelForm entries plus
 * header and footer images, a start and finish date, a location and page-numbering switches.
 * NoDataFound is derived from the array on every read rather than stored, so it cannot disagree
 * with the rows actually present.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.DrameTor
{
    public class FailedIronReportModel : PribeVio.Ignite.ValueObject
    {
        /// <summary>
        /// The JSON key here is drameTorModelForm, not failedIronReportModelForm, and any payload
        /// must use that key. Keep the attribute if the property is renamed.
        /// </summary>
        [JsonProperty("drameTorModelForm")]
        public FailedIronReportModelForm[] FailedIronReportModelForm { get; set; }
        [JsonProperty("finishDate")]
        public string FinishDate { get; set; }
        [JsonProperty("footerImage")]
        public string FooterImage { get; set; }
        [JsonProperty("headerImage")]
        public string HeaderImage { get; set; }
        [JsonProperty("location")]
        public string Location { get; set; }
        [JsonProperty("noDataFound")]
        public bool NoDataFound => FailedIronReportModelForm == null || FailedIronReportModelForm.Length == 0;
        [JsonProperty("showPageNumber")]
        public bool ShowPageNumber { get; set; }
        [JsonProperty("showTotalPages")]
        public bool ShowTotalPages { get; set; }
        [JsonProperty("startDate")]
        public string StartDate { get; set; }

        public FailedIronReportModel()
        {
        }

    }
}
