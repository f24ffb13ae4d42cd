using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.AssetWithAttribute;

namespace PribeVio.TESSALink.Domain.Reports.AssetWithAttributeReport.AssetWithAttribute
{
    /// <summary>
    /// Contract of the asset with attribute report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface IAssetWithAttributeDomainService : IReportDomainService<IAssetWithAttributeReportInputParameters>
    {
    }
}
