/*
 * Declares the asset list contract: asynchronous create, read, update and remove calls, each
 * scoped by a tenant id.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.AssetLists;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public interface IAssetListDomainService: IDomainService
    {
        Task<IAssetList> CreateNew(string tenantId, IAssetList assetList);
        Task<IAssetList[]> GetAll(string tenantId);
        Task<IAssetList> GetById(string tenantId, string id);
        /// <summary>
        /// This is keyed by an asset id rather than a list id, unlike RemoveById.
        /// </summary>
        Task RemoveAssetFromLists(string tenantId, string assetId);
        Task RemoveById(string tenantId, string id);
        Task<IAssetList> Update(string tenantId, string id, IAssetList assetList);
    }
}
