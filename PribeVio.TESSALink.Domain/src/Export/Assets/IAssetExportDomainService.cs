using PribeVio.TESSALink.Model.Exports;

namespace PribeVio.TESSALink.Domain.Export.Assets
{
    /// <summary>
    /// Contract of the asset export, resolved by its own interface apart from the other exports that share the generic export interface.
    /// </summary>
    public interface IAssetExportDomainService : IExportDomainService<IExportInputParameters>
    {
    }
}
