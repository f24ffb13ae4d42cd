using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.Safety;

namespace PribeVio.TESSALink.Domain.Reports.CompletedOpsFormsDetails
{
    /// <summary>
    /// Contract of the complete ops forms details report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface ICompleteOpsFormsDetailsReportDomainService : IReportDomainService<ISafetyReportInputParameters>
    {
    }
}
