using System.Collections.Generic;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.DyePenetrantInspection
{
    /// <summary>
    /// Root object of a dye penetrant report, with one form per inspected item.
    /// </summary>
    public class DyePenetrantInspectionReportModel : PribeVio.Ignite.ValueObject
    {
        /// <summary>
        /// The JSON key differs from the C# type name pattern used elsewhere. Renaming it breaks
        /// the template.
        /// </summary>
        [JsonProperty("dyePenetrantInspectionReportModel")]
        public DyePenetrantInspectionReportModelForm[] DyePenetrantInspectionReportModelForm { get; set; }

        /// <summary>
        /// Footer Image
        /// </summary>
        [JsonProperty("footerImage")]
        public string FooterImage { get; set; }

        /// <summary>
        /// Header Image
        /// </summary>
        [JsonProperty("headerImage")]
        public string HeaderImage { get; set; }

        /// <summary>
        /// Check if Asset List is empty
        /// </summary>
        [JsonProperty("noDataFound")]
        public bool NoDataFound => this.DyePenetrantInspectionReportModelForm == null || this.DyePenetrantInspectionReportModelForm.Length == 0;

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
