using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.Safety.PeriodicAssetsReport;

namespace PribeVio.TESSALink.Domain.Reports.Safety.PeriodicAssetsReport
{
    /// <summary>
    /// Contract of the periodic assets report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface IPeriodicAssetsReportDomainService : IReportDomainService<IPeriodicAssetsReportInputParameters>
    {
    }
}
