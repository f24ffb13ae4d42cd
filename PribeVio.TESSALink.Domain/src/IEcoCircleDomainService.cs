/*
 * Declares eco circle operations scoped by tenant: create, read, search, update and remove. It
 * also returns the asset and participant strings gathered for a tenant.
 */
using System;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.EcoCircles;

namespace PribeVio.TESSALink.Domain {
    public interface IEcoCircleDomainService : IDomainService {
        Task<IEcoCircle> CreateNew(string tenantId, IEcoCircle ecoCircle);
        Task<IEcoCircle> GetById(string tenantId, String id);
        Task<IEcoCircle[]> GetAll(string tenantId);
        /// <summary>
        /// This parameterless overload is the only member that takes no tenant id.
        /// </summary>
        Task<IEcoCircle[]> GetAll();
        Task<IEcoCircle[]> GetByName(string tenantId, String name);
        Task<IEcoCircle[]> Search(String tenantId, SearchCriteria<EcoCircle> searchCriteria, bool recursive = false);
        Task<IEcoCircle> Update(string tenantId, String id, IEcoCircle ecoCircle);
        Task RemoveById(string tenantId, String id);
        /// <summary>
        /// GetAllAssets and GetAllParticipants return plain strings rather than entities. Only
        /// GetAllAssets has the recursive flag, which defaults to false.
        /// </summary>
        Task<string[]> GetAllAssets(string tenantId, bool recursive = false);
        Task<string[]> GetAllParticipants(string tenantId);
    }
}
