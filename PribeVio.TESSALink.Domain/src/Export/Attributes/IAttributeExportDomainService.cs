using PribeVio.TESSALink.Model.Exports;

namespace PribeVio.TESSALink.Domain.Export.Attributes
{
    /// <summary>
    /// Contract of the attribute export, resolved by its own interface apart from the other exports that share the generic export interface.
    /// </summary>
    public interface IAttributeExportDomainService : IExportDomainService<IExportInputParameters>
    {
    }
}
