namespace PribeVio.TESSALink.Domain.Import.AssetTemplates
{
    /// <summary>
    /// Contract of the asset template import, resolved by its own interface apart from the other imports that share the generic import interface.
    /// </summary>
    public interface IAssetTemplateImportDomainService : IImportDomainService<AssetTemplateImport>
    {
    }
}
