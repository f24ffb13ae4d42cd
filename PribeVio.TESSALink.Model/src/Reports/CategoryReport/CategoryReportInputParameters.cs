/*
 * Input for the category report, adding two string parameters to the ReportInputParameter base.
 */
namespace PribeVio.TESSALink.Model.Reports.CategoryReport
{
    using PribeVio.Ignite.Jobs.Reporting;

    using Newtonsoft.Json;

    public sealed class CategoryReportInputParameters : ReportInputParameter, ICategoryReportInputParameter
    {
        #region Public Properties

        /// <summary>
        /// The setters are internal, so code outside this assembly cannot assign them; Json.NET can
        /// still fill them because they carry JsonProperty.
        /// </summary>
        [JsonProperty(PropertyName = "parameter1")]
        public string Parameter1 { get; internal set; }

        [JsonProperty(PropertyName = "parameter2")]
        public string Parameter2 { get; internal set; }

        #endregion Public Properties
    }
}
