/*
 * Declares a single asynchronous move operation that takes a tenant id and an AssetMoveData
 * payload.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public interface IAssetMoveDomainService: IDomainService
    {
        Task MoveAssets(string tenantId, AssetMoveData assetMoveData);
    }
}
