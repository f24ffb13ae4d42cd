using PribeVio.TESSALink.Model.Exports;

namespace PribeVio.TESSALink.Domain.Export.Forms
{
    /// <summary>
    /// Contract of the form export, resolved by its own interface apart from the other exports that share the generic export interface.
    /// </summary>
    public interface IFormExportDomainService : IExportDomainService<IExportInputParameters>
    {
    }
}
