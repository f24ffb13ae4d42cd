/*
 * Parameters for an administrative report, bound from JSON apart from SourceFile, which has to be
 * set in code.
 */
using PribeVio.TESSALink.Model.Reports.Administrative;
using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.Reports.Administrative
{
    public class AdministrativeReportInputMessage : IAdministrativeReportInputMessage
    {
        /// <summary>
        /// Non-nullable, so an omitted endDate, startDate or refDate deserializes to
        /// DateTime.MinValue rather than null.
        /// </summary>
        [JsonProperty("endDate")]
        public DateTime EndDate { get; set; }
        [JsonProperty("outputFormat")]
        public PribeVio.Ignite.Jobs.Reporting.ReportOutputFormat OutputFormat { get; set; }
        [JsonProperty("refDate")]
        public DateTime RefDate { get; set; }
        [JsonProperty("scheduleName")]
        public string ScheduleName { get; set; }
        [JsonIgnore]
        public object SourceFile { get; set; }
        [JsonProperty("startDate")]
        public DateTime StartDate { get; set; }
        /// <summary>
        /// No attributes constrain it; an omitted value leaves the array null.
        /// </summary>
        [JsonProperty("tenantIds")]
        public string[] TenantIds { get; set; }
        [JsonProperty("timeZoneOffset")]
        public int TimeZoneOffset { get; set; }
    }
}
