namespace PribeVio.TESSALink.Domain.Import.Assets
{
    /// <summary>
    /// Contract of the asset import, resolved by its own interface apart from the other imports that share the generic import interface.
    /// </summary>
    public interface IAssetImportDomainService : IImportDomainService<AssetImport>
    {
    }
}
