namespace PribeVio.TESSALink.Domain.Import.AssetAttachment
{
    /// <summary>
    /// Contract of the asset attachment import, resolved by its own interface apart from the other imports that share the generic import interface.
    /// </summary>
    public interface IAssetAttachmentImportDomainService : IImportDomainService<AssetAttachmentImport>
    {
    }
}
