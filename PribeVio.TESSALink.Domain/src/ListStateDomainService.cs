/*
 * Manages saved list states per tenant through the inherited Repository. Creating and updating
 * reject a name already used for the same list type, matched without regard to case or surrounding
 * spaces. Listing filters by tenant and list type, and removal passes straight to the repository.
 */
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.ListStates;

namespace PribeVio.TESSALink.Domain
{
    public class ListStateDomainService : DomainService<ListState>, IListStateDomainService
    {
        private readonly ICurrentUser _currentUser;

        public ListStateDomainService(IApplicationContext applicationContext) : base(applicationContext)
        {
            _currentUser = applicationContext.CurrentUser;
        }

        public async Task<IListState> CreateNew(string tenantId, IListState listState)
        {
            // Both names are lowered and trimmed before comparing, so " Open " and "open" collide.
            // List types are compared by their string form.
            var listStateExists = await Repository.Exists(tenantId, x => x.Name.ToLower().Trim() == listState.Name.ToLower().Trim() && x.ListType.ToString() == listState.ListType.ToString());

            if (listStateExists)
                throw new TESSALinkException($"Filter name {listState.Name} already exists");

            var newListStates = ListState.CreateNew(tenantId, listState);

            await Repository.Add(tenantId, newListStates, nameof(CreateNew));

            return newListStates;
        }
        
        public async Task<IListState[]> GetAll(string tenantId, ListType listType)
        {
            var listStates = await Repository.Find(x => x.TenantId == tenantId && x.ListType.ToString() == listType.ToString(), callerMethodName: nameof(GetAll));

            return listStates;
        }

        public async Task RemoveById(string tenantId, string id)
        {
            await Repository.Remove(tenantId, id, callerMethodName: nameof(RemoveById));
        }

        public async Task<IListState> Update(string tenantId, string id, IListState listState)
        {
            // Applies the same name and list-type rule as CreateNew, with the id of the record
            // being updated also passed along.
            var isDuplicateListStates = await Repository.CheckForDuplicates(tenantId, id, x => x.Name.ToLower().Trim() == listState.Name.ToLower().Trim() && x.ListType.ToString() == listState.ListType.ToString(), callerMethodName: nameof(Update));

            if (isDuplicateListStates)
                throw new TESSALinkException($"Filter {listState.Name} already exists");

            var existingListState = await Repository.FindById(tenantId, id, callerMethodName: nameof(Update));

            // The stored record is changed in place from the incoming state and then saved. The
            // save uses the stored record's own TenantId rather than the tenantId argument.
            existingListState.Update(listState);

            await Repository.Update(existingListState.TenantId, id, existingListState, callerMethodName: nameof(Update));

            return existingListState;
        }


    }
}
