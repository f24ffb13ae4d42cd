/*
 * Adds the id of the one job the summary report covers to the shared report input parameters,
 * bound from the JSON name jobId.
 */
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CertPlan.MyJobSummaryReport
{
    public class MyJobSummaryReportInputParameters : ReportInputParameter, IMyJobSummaryReportInputParameters
    {
        [JsonProperty("jobId")]
        public string JobId { get; set; }
    }
}
