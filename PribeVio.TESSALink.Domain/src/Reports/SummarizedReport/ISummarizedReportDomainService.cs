using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.Safety;

namespace PribeVio.TESSALink.Domain.Reports.SummarizedReport
{
    /// <summary>
    /// Contract of the summarized report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface ISummarizedReportDomainService : IReportDomainService<ISafetyReportInputParameters>
    {
    }
}
