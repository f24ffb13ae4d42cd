/*
 * Declares tenant-scoped locations arranged as a tree under a root. The contract covers lookups,
 * criteria search, children and parent queries, re-parenting and ordering. It also covers queries
 * that span customer, branch and eco circle participant locations.
 */
using System;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;

namespace PribeVio.TESSALink.Domain {
    public interface ILocationDomainService : IDomainService {
        Task<ILocation[]> GetAll(string tenantId);
        Task<ILocation[]> GetByName(string tenantId, string name);
        Task<ILocation> GetById(string tenantId, string id);
        /// <summary>
        /// Only the batch lookup exposes resolveDependences, and it defaults to true.
        /// </summary>
        Task<ILocation[]> GetByIds(string tenantId, string[] ids, bool resolveDependences = true);
        Task<ILocation[]> Search(string tenantId, ISearchCriteria<Location> searchCriteria, bool recursive = false);
        Task<ILocation[]> SearchByCustomers(string tenantId, ISearchCriteria<Location> searchCriteria);
        /// <summary>
        /// A tenant has one root location, with a getter and a separate CreateRootLocation that
        /// takes only the tenant id.
        /// </summary>
        Task<ILocation> GetRootLocation(string tenantId);
        Task<ILocation> CreateNew(string tenantId, ILocation location);
        Task<ILocation> Update(string tenantId, String id, ILocation location);
        Task RemoveById(string tenantId, String id);
        /// <summary>
        /// GetAllChildren starts from one location id. GetAllChildrenByMultipleIds does the same
        /// for an array of ids in one call.
        /// </summary>
        Task<ILocation[]> GetAllChildren(string tenantId, string locationid);
        Task<ILocation[]> GetAllChildrenByMultipleIds(string tenantId, string[] locationids);
        Task<ILocation> CreateRootLocation(string tenantId);
        Task<ILocation> GetParentLocationById(string tenantId, string id);
        /// <summary>
        /// Re-parenting takes the location id and the new parent's id, and returns the moved
        /// location.
        /// </summary>
        Task<ILocation> ChangeParentLocation(string tenantId, string id, string newParentLocationId);
        /// <summary>
        /// The new order is a plain integer position for the given location.
        /// </summary>
        Task<ILocation> ChangeOrder(string tenantId, string id, int newOrder);
        Task<ILocation[]> GetChildLocationsById(string tenantId, string id);
        /// <summary>
        /// Takes an array of customer tenants instead of a tenant id, and returns their locations
        /// together.
        /// </summary>
        Task<ILocation[]> GetAllCustomersLocations(ITenant[] customers);
        /// <summary>
        /// These two calls widen the set from a single tenant id: first to customer and branch
        /// locations, then also to eco circle participant locations.
        /// </summary>
        Task<ILocation[]> GetCustomerAndBranchLocations(string tenantId);
        Task<ILocation[]> GetCustomerBranchAndEcoCircleParticipantLocations(string tenantId);
    }
}
