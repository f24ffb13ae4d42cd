using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.CustomReport.IxvaRo;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.IxvaRo.PressureTestForm
{
    /// <summary>
    /// Contract of the pressure test form report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface IPressureTestFormDomainService : IReportDomainService<IPressureTestReportInputParameters>
    {
    }
}
