/*
 * Declares tenant-scoped list states: create, list filtered by a ListType, update by id, and
 * remove by id. No single-item lookup is declared.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.ListStates;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain {
    public interface IListStateDomainService : IDomainService {
        Task<IListState> CreateNew(string tenantId, IListState listState);
        Task<IListState[]> GetAll(string tenantId, ListType listType);
        Task<IListState> Update(string tenantId, string id, IListState listState);
        Task RemoveById(string tenantId, string id);
    }
}
