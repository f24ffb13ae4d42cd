/*
 * Carries the data for a complete operations report: an array of report forms, header and footer
 * images, a report date and page number flags, each bound to a JSON name. NoDataFound is derived
 * from the forms array and has no setter.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Forms;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.MiriNor
{
    public class MiriNorCompleteOpsReportModel : ValueObject
    {
        [JsonProperty("miriNorCompleteOpsReportForms")]
        public MiriNorCompleteOpsReportForm[] MiriNorCompleteOpsReportForms { get; set; }

        [JsonProperty("footerImage")]
        public string FooterImage { get; set; }

        [JsonProperty("headerImage")]
        public string HeaderImage { get; set; }

        [JsonProperty("noDataFound")]
        public bool NoDataFound
        {
            get
            {
                // The array has no initializer, so a fresh instance reports no data until forms
                // are assigned. Null and an empty array both give true.
                return MiriNorCompleteOpsReportForms == null || MiriNorCompleteOpsReportForms.Length == 0;
            }
        }

        [JsonProperty("reportDate")]
        public string ReportDate { get; set; }

        [JsonProperty("showPageNumber")]
        public bool ShowPageNumber { get; set; }

        [JsonProperty("showTotalPages")]
        public bool ShowTotalPages { get; set; }

    }
}
