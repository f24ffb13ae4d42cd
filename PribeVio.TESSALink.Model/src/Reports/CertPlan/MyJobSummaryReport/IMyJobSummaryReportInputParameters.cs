/*
 * Report input naming a single job through its read-only JobId.
 */
using PribeVio.Ignite.Jobs.Reporting;

namespace PribeVio.TESSALink.Model.Reports.CertPlan.MyJobSummaryReport
{
    public interface IMyJobSummaryReportInputParameters : IReportInputParameter
    {
        string JobId { get; }
    }
}
