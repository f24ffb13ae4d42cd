/*
 * Report input carrying two read-only string values, Parameter1 and Parameter2.
 */
using PribeVio.Ignite.Jobs.Reporting;

namespace PribeVio.TESSALink.Model.Reports.CategoryReport
{
    public interface ICategoryReportInputParameter : IReportInputParameter
    {
        string Parameter1 { get; }
        string Parameter2 { get; }
    }
}
