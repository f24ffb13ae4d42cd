using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.AssetReport;

namespace PribeVio.TESSALink.Domain.Reports.AssetReport.LiftingRigging
{
    /// <summary>
    /// Contract of the lifting rigging report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface ILiftingRiggingReportDomainService : IReportDomainService<IAssetReportInputParameter>
    {
    }
}
