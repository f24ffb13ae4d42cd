/*
 * Declares the asset template export contract; it adds no members beyond the generic export
 * interface.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.Exports;

namespace PribeVio.TESSALink.Domain.Export.AssetTemplates
{
    public interface IAssetTemplateExportDomainService : IExportDomainService<IExportInputParameters>
    {
    }
}
