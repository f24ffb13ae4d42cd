using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.Safety;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.DyePenetrantInspection
{
    /// <summary>
    /// Contract of the dye penetrant inspection report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface IDyePenetrantInspectionReportDomainService : IReportDomainService<ISafetyReportInputParameters>
    {
    }
}
