using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.Safety;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.Mirivik
{
    /// <summary>
    /// Contract of the mirivik pressure test report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface IMirivikPressureTestReportDomainService : IReportDomainService<ISafetyReportInputParameters>
    {
    }
}
