namespace PribeVio.TESSALink.Domain.Import.Locations
{
    /// <summary>
    /// Contract of the location import, resolved by its own interface apart from the other imports that share the generic import interface.
    /// </summary>
    public interface ILocationImportDomainService : IImportDomainService<LocationImport>
    {
    }
}
