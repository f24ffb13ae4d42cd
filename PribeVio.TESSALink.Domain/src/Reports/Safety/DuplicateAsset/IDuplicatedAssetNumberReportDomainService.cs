using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.AssetReport;

namespace PribeVio.TESSALink.Domain.Reports.Safety.DuplicateAsset
{
    /// <summary>
    /// Contract of the duplicated asset number report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface IDuplicatedAssetNumberReportDomainService : IReportDomainService<IAssetReportInputParameter>
    {
    }
}
