namespace PribeVio.TESSALink.Domain.Import.Attributes
{
    /// <summary>
    /// Contract of the attribute import, resolved by its own interface apart from the other imports that share the generic import interface.
    /// </summary>
    public interface IAttributeImportDomainService : IImportDomainService<AttributeImport>
    {
    }
}
