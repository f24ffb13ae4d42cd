using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.Safety;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.MiriNor
{
    /// <summary>
    /// Contract of the miri nor complete ops report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface IMiriNorCompleteOpsReportDomainService : IReportDomainService<ISafetyReportInputParameters>
    {
    }
}
