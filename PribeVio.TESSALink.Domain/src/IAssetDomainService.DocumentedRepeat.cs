/*
 * Declares the asynchronous asset operations of the domain layer. Every method takes a tenant id
 * first, so each call is scoped to one tenant. Each returns a Task that the caller must await to
 * see completion or failure. The operations fall into three groups: bulk actions over arrays of
 * asset ids (adding to an EcoCircle, applying attachments, applying a template); duplicate and
 * protection checks; and creation paths that return the resulting IAsset. The two
 * CheckForDuplicates overloads differ only in whether the asset object is passed alongside its id.
 * The interface imposes no shared state or call order; those belong to whatever implements it.
 */
using PribeVio.TESSALink.Model.Assets;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// Only the signatures are fixed here. Argument checking, the outcome of an empty or
    /// duplicate-filled assetIds array, and which exceptions a failing call raises are all left to
    /// each implementation. Callers therefore should not depend on one implementation's handling of
    /// those cases. Methods returning a plain Task report only completion, so any result must come
    /// from a follow-up call.
    /// </summary>
    public interface IAssetDomainService
    {
        /// <summary>
        /// Adds given assets to the defined EcoCircle.
        /// </summary>
        /// <param name="tenantId">Tenant Id.</param>
        /// <param name="ecoCircleId">EcoCircle Id.</param>
        /// <param name="assetIds">Array or Asset Ids.</param>
        Task AddToEcoCircle(string tenantId, string ecoCircleId, string[] assetIds);

        /// <summary>
        /// Applies an attachment to an asset if it is the only one with a matching serial number for a tenant.
        /// </summary>
        /// <param name="tenantId">Tenant Id.</param>
        /// <param name="serialNumber">Serial Number of a Asset to search for.</param>
        /// <param name="file">The attachment file.</param>
        /// <returns>AssetId for the Asset updated.</returns>
        Task<string> ApplyAttachmentBySerialNumber(string tenantId, string serialNumber, string fileName, byte[] file);

        /// <summary>
        /// Applies given attachments to mutiple given assets.
        /// </summary>
        /// <param name="tenantId">Tenant Id.</param>
        /// <param name="attachments">Array of Attachments.</param>
        /// <param name="assetIds">Array of Asset Ids.</param>
        Task ApplyAttachments(string tenantId, Ignite.Attachment[] attachments, string[] assetIds);

        /// <summary>
        /// Applies given Asset Template to mutiple given assets.
        /// </summary>
        /// <param name="tenantId">Tenant Id.</param>
        /// <param name="templateId">Asset Template Id.</param>
        /// <param name="assetIds">Array of Asset Ids.</param>
        Task ApplyTemplate(string tenantId, string templateId, string[] assetIds);

        /// <summary>
        /// Checks for duplicate assets.
        /// </summary>
        /// <param name="tenantId">Tenant Id.</param>
        /// <param name="assetId">Asset Id.</param>
        /// <param name="asset">Asset Object.</param>
        Task CheckForDuplicates(string tenantId, string assetId, IAsset asset);

        /// <summary>
        /// Checks for duplicate assets.
        /// </summary>
        /// <param name="tenantId">Tenant Id.</param>
        /// <param name="assetId">Asset Id.</param>
        Task CheckForDuplicates(string tenantId, string assetId);

        /// <summary>
        /// Check if Assets are protected (in EcoCircle) by Id.
        /// </summary>
        /// <param name="tenantId">Tenant Id.</param>
        /// <param name="assetIds">Array of Asset Ids.</param>
        Task<IAsset[]> CheckProtectedAssetsByIds(string tenantId, string[] assetIds);

        /// <summary>
        /// Clones existing Asset.
        /// </summary>
        /// <param name="tenantId">Tenant Id.</param>
        /// <param name="id">Existing Asset Id.</param>
        /// <param name="number">Asset Number to be assigned to cloned Asset.</param>
        Task<IAsset> Clone(string tenantId, string id, string number);

        /// <summary>
        /// Creates Asset from a template.
        /// </summary>
        /// <param name="tenantId">Tenant Id.</param>
        /// <param name="templateId">Asset Template Id.</param>
        /// <param name="resolveChildDependencies">Bool to resolve all child dependencies of the Asset.</param>
        Task<IAsset> CreateFromTemplate(string tenantId, string templateId, bool resolveChildDependencies = false);

        /// <summary>
        /// Creates new manual Asset.
        /// </summary>
        /// <param name="tenantId">Tenant Id.</param>
        /// <param name="asset">Asset Object.</param>
        Task<IAsset> CreateNew(string tenantId, IAsset asset);
    }
}
