/*
 * Declares the asynchronous contract for custom statuses: create, look up by id, ids or name,
 * list, search by criteria, update and remove. No member takes a tenant id. Three listing calls
 * default onlyOptIn to true. ClearCache is the only synchronous member.
 */
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.CustomStatuses;

namespace PribeVio.TESSALink.Domain {
    public interface ICustomStatusDomainService : IDomainService {
        Task<ICustomStatus> CreateNew(ICustomStatus category);
        Task<ICustomStatus> GetById(string id);
        Task<ICustomStatus[]> GetByIds(string[] ids);
        Task<ICustomStatus[]> GetAll(bool onlyOptIn = true);
        Task<ICustomStatus[]> GetAllWithSystemStatuses(bool onlyOptIn = true);
        Task<ICustomStatus[]> GetByName(string name);
        Task<ICustomStatus[]> Search(ISearchCriteria<CustomStatus> searchCriteria, bool onlyOptIn = true);
        Task<ICustomStatus> Update(string id, ICustomStatus category);
        Task RemoveById(string id);
        void ClearCache();
    }
}
