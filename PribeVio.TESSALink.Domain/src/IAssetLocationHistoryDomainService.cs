/*
 * Declares the asset location history contract, with one tenant-scoped create call and one
 * tenant-scoped lookup.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.AssetLocationHistories;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public interface IAssetLocationHistoryDomainService: IDomainService
    {
        Task<IAssetLocationHistory> CreateNew(string tenantId, IAssetLocationHistory assetLocationHistory);
        Task<IAssetLocationHistory[]> GetByAssetId(string tenantId, string id);
    }
}
