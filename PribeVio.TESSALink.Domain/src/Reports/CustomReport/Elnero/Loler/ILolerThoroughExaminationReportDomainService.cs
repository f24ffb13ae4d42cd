using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.Safety;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.Elnero.Loler
{
    /// <summary>
    /// Contract of the loler thorough examination report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface ILolerThoroughExaminationReportDomainService : IReportDomainService<ISafetyReportInputParameters>
    {
    }
}
