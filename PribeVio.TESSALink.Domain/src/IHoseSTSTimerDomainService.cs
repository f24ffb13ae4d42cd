/*
 * Declares the contract for IHoseString entities, scoped by tenant: create, read, list, search,
 * update and remove. It also adds and removes assets, starts and stops a hose string, and gets or
 * creates a location through a staging connection. Mutating calls return the resulting hose
 * string.
 */
using PribeVio.Ignite;
using System.Threading.Tasks;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.HoseStrings;
using PribeVio.TESSALink.Model.Locations;

namespace PribeVio.TESSALink.Domain {
    public interface IHoseSTSTimerDomainService : IDomainService{
        Task<IHoseString> GetById(string tenantId, string id);
        /// <summary>
        /// Only the batch lookup exposes resolveDependences, and it defaults to true.
        /// </summary>
        Task<IHoseString[]> GetByIds(string tenantId, string[] ids, bool resolveDependences = true);
        Task<IHoseString> GetByAssetId(string tenantId, string assetId);
        /// <summary>
        /// A location id yields one hose string that the call either gets or creates, so callers
        /// always receive an instance back.
        /// </summary>
        Task<IHoseString> GetOrCreateByLocationId(string tenantId, string locationId);
        Task<IHoseString> CreateNew(string tenantId, IHoseString hoseString);
        Task<IHoseString> Update(string tenantId, string id, IHoseString hoseString);
        Task RemoveById(string tenantId, string id);
        Task<IHoseString[]> GetAll(string tenantId);
        /// <summary>
        /// Adding and removing assets both take the hose string id and an array of asset ids, and
        /// return the updated hose string.
        /// </summary>
        Task<IHoseString> AddAssetsToHoseString(string tenantId, string hoseStringId, string[] assetIds);
        Task<IHoseString> RemoveAssetsFromHoseString(string tenantId, string hoseStringId, string[] assetIds);
        /// <summary>
        /// Start and Stop take only the hose string id and return the hose string after the change.
        /// </summary>
        Task<IHoseString> Start(string tenantId, string hoseStringId);
        Task<IHoseString> Stop(string tenantId, string hoseStringId);
        Task<IHoseString[]> Search(string tenantId, ISearchCriteria<HoseString> searchCriteria, bool recursive = false);
        /// <summary>
        /// This is the only member that returns an ILocation, and it needs nothing but the tenant
        /// id.
        /// </summary>
        Task<ILocation> GetOrCreateStagingConnection(string tenantId);
    }
}
