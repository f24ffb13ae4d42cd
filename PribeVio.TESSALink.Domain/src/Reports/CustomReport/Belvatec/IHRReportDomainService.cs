using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.Safety;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.Belvatec
{
    /// <summary>
    /// Contract of the hr report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface IHRReportDomainService : IReportDomainService<ISafetyReportInputParameters>
    {
    }
}
