using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.AssetReport;

namespace PribeVio.TESSALink.Domain.Reports.AssetReport.AssetCheckInOutReport
{
    /// <summary>
    /// Contract of the asset check in out report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface IAssetCheckInOutReport : IReportDomainService<IAssetReportInputParameter>
    {
    }
}
