using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.Safety;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.DrameTor.FailedIron
{
    /// <summary>
    /// Contract of the failed iron report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface IFailedIronReportDomainService : IReportDomainService<ISafetyReportInputParameters>
    {
    }
}
