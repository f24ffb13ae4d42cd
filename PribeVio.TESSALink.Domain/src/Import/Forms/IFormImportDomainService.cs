namespace PribeVio.TESSALink.Domain.Import.Forms
{
    /// <summary>
    /// Contract of the form import, resolved by its own interface apart from the other imports that share the generic import interface.
    /// </summary>
    public interface IFormImportDomainService : IImportDomainService<FormImport>
    {
    }
}
