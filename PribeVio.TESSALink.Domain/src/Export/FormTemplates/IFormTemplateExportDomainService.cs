using PribeVio.TESSALink.Model.Exports;

namespace PribeVio.TESSALink.Domain.Export.FormTemplates
{
    /// <summary>
    /// Contract of the form template export, resolved by its own interface apart from the other exports that share the generic export interface.
    /// </summary>
    public interface IFormTemplateExportDomainService : IExportDomainService<IExportInputParameters>
    {
    }
}
