/*
 * Holds the form template ids and report titles that configure a custom report, under camelCase
 * JSON keys.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport
{
    public class CustomReportOptions
    {
        [JsonProperty("formTemplateIds")]
        public string[] FormTemplatesIds { get; set; }
        [JsonProperty("reportTitles")]
        public string[] ReportTitles { get; set; }
    }
}
