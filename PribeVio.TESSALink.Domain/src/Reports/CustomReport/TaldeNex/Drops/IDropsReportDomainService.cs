using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.Safety;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.Drops
{
    /// <summary>
    /// Contract of the drops report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface IDropsReportDomainService : IReportDomainService<ISafetyReportInputParameters>
    {
    }
}
