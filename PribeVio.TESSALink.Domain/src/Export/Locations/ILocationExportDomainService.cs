using PribeVio.TESSALink.Model.Exports;

namespace PribeVio.TESSALink.Domain.Export.Locations
{
    /// <summary>
    /// Contract of the location export, resolved by its own interface apart from the other exports that share the generic export interface.
    /// </summary>
    public interface ILocationExportDomainService : IExportDomainService<IExportInputParameters>
    {
    }
}
