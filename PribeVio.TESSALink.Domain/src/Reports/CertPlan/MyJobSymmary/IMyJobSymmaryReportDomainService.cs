using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.CertPlan.MyJobSummaryReport;

namespace PribeVio.TESSALink.Domain.Reports.CertPlan.MyJobSymmary
{
    /// <summary>
    /// Contract of the my job symmary report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface IMyJobSymmaryReportDomainService : IReportDomainService<IMyJobSummaryReportInputParameters>
    {
    }
}
