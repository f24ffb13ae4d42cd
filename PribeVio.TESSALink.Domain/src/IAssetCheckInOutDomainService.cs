/*
 * Declares the asynchronous contract for asset check-in and check-out records, with every call
 * scoped by a tenant id passed first.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public interface IAssetCheckInOutDomainService : IDomainService
    {
        Task<IAssetCheckInOut> CreateNew(string tenantId, IAssetCheckInOut assetCheckInOut);

        /// <summary>
        /// Unlike the single-record overload, this one takes many asset ids with one shared record
        /// value and returns an array.
        /// </summary>
        Task<IAssetCheckInOut[]> CreateNew(string tenantId, string[] assetIds, IAssetCheckInOut assetCheckInOuts);

        Task<IAssetCheckInOut[]> GetByAssetId(string tenantId, string assetId);
        Task<IAssetCheckInOut[]> GetByAssetIds(string tenantId, string[] assetIds);

        Task<IAssetCheckInOut> GetById(string tenantId, string id);

        /// <summary>
        /// The default of false for the flag applies whenever a caller leaves it out.
        /// </summary>
        Task<IAssetCheckInOut[]> GetLatestByAsset(string tenantId, string[] assetIds, bool addDefaultForNeverChecked = false);

        /// <summary>
        /// This is the only lookup here keyed by a user id rather than by asset or record ids.
        /// </summary>
        Task<IAssetCheckInOut[]> GetLatestByUserId(string tenantId, string userId);

        Task RemoveById(string tenantId, string id);

        Task<IAssetCheckInOut> Update(string tenantId, string id, IAssetCheckInOut assetCheckInOut);
    }
}
