using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.Safety;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.Loler
{
    /// <summary>
    /// Contract of the loler report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface ILolerReportDomainService : IReportDomainService<ISafetyReportInputParameters>
    {
    }
}
