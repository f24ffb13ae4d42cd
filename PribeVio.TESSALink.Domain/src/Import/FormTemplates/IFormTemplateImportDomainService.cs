namespace PribeVio.TESSALink.Domain.Import.FormTemplates
{
    /// <summary>
    /// Contract of the form template import, resolved by its own interface apart from the other imports that share the generic import interface.
    /// </summary>
    public interface IFormTemplateImportDomainService : IImportDomainService<FormTemplateImport>
    {
    }
}
