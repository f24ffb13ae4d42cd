/*
 * Manages reorder contacts for tenants within the caller's branch hierarchy. Every public method
 * first asks the tenant domain service whether the given tenant is on the caller's hierarchy, then
 * reads or writes through the inherited Repository. Most returned contacts pass through
 * ResolveDependencies, which fills in a tenant name from the tenant ids in AssignedTo. Id lookups
 * search across all tenants and then keep only contacts whose TenantId is one of the hierarchy's
 * branch ids. Distribute copies contacts into branches by calling CreateNew, so each copy goes
 * through the same access and email checks.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Sorting;
using PribeVio.TESSALink.Model.ReorderContacts;
using PribeVio.TESSALink.Model.Reorders;
using PribeVio.TESSALink.Model.ScheduledReports;
using PribeVio.TESSALink.Model.Tenants;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public class ReorderContactDomainService : DomainService<ReorderContact>, IReorderContactDomainService
    {
        /// <summary>
        /// Supplies the hierarchy access check, the hierarchy branch ids, the branch lists used by
        /// Search and the tenant names used by ResolveDependencies.
        /// </summary>
        private readonly ITenantDomainService _tenantDomainService = null;

        public ReorderContactDomainService(IApplicationContext applicationContext, ITenantDomainService tenantDomainService) : base(applicationContext)
        {
            // A null tenant service is rejected at construction, so later methods can call it
            // without null checks.
            _tenantDomainService = tenantDomainService ?? throw new TESSALinkException(nameof(tenantDomainService));
        }
        /// <summary>
        /// Merges customerIds into each contact's existing AssignedTo without duplicates, with the
        /// new ids first; for example, customerIds [A, B] and existing [B, C] give A, B, B, C,
        /// which Distinct reduces to A, B, C.
        /// </summary>
        public async Task Assign(string tenantId, string[] ids, string[] customerIds)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }
            // Contacts are fetched across all tenants here; the next lines drop any whose TenantId
            // is outside the hierarchy, so those ids are skipped without an error.
            var contacts = await Repository.FindByIds<ReorderContact>(Tenant.Any, ids, nameof(Assign));
            string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);
            contacts = contacts.Where(x => hierarchyBranchIds.Any(y => y == x.TenantId)).ToArray();
            foreach (var contact in contacts)
            {
                var assignedTo = customerIds.ToList();
                if (contact.AssignedTo != null)
                {
                    assignedTo.AddRange(contact.AssignedTo);
                }
                contact.SetAssignedTo(assignedTo.Distinct().ToArray());
                // Each contact is saved under its own TenantId, which may be any branch in the
                // hierarchy rather than tenantId itself.
                await Repository.Update(contact.TenantId, contact.Id, contact, nameof(Assign));
            }
        }

        public async Task<IReorderContact> CreateNew(string tenantId, IReorderContact contact)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }
            // Uniqueness is checked only within tenantId and by exact email equality, so a
            // different letter case counts as a new email here.
            if (await Repository.Exists(tenantId, n => n.Email == contact.Email))
            {
                throw new TESSALinkException($"Contact with email {contact.Email} already exists.");
            }
            var newContact = ReorderContact.CreateNew(tenantId, contact);
            await Repository.Add(tenantId, newContact, nameof(CreateNew));
            // ResolveDependencies works on arrays, so the single new contact is wrapped and
            // unwrapped with FirstOrDefault.
            return (await ResolveDependencies(newContact)).FirstOrDefault();
        }

        public async Task Distribute(string tenantId, string[] branchIds, string[] reorderContactIds)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }
            var reorderContacts = await Repository.FindByIds<ReorderContact>(tenantId, reorderContactIds, nameof(Distribute));
            // Every requested id must exist under tenantId; a count mismatch stops the whole
            // distribution before any copy is made.
            if (reorderContacts.Length != reorderContactIds.Length)
            {
                throw new TESSALinkNotFoundException("One or more of the Reorder Contatcs provided were not found.");
            }
            foreach (var branchId in branchIds)
            {
                foreach (var rc in reorderContacts)
                {
                    var newReorderContact = ReorderContact.CreateNew(branchId, rc.Description, rc.Email, rc.FirstName, rc.LastName);
                    // Makes one copy per branch and contact, so 2 branches and 3 contacts mean 6
                    // CreateNew calls; a failed access or email check on one copy throws, and
                    // copies made in earlier iterations are not undone by this method.
                    await CreateNew(branchId, newReorderContact);
                }
            }
        }

        public async Task<IReorderContact[]> GetAll(string tenantId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }
            string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);
            // Returns contacts owned by any branch in the hierarchy, not just tenantId, in the
            // order given by GetSortCriteria.
            IReorderContact[] schedulers = await Repository.Find(x => hierarchyBranchIds.Contains(x.TenantId), GetSortCriteria(), null, null, nameof(GetAll));
            return await ResolveDependencies(schedulers);
        }

        public async Task<IReorderContact> GetById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }
            var contact = await Repository.FindById(Tenant.Any, id, nameof(GetById));
            // With an empty tenantId the hierarchy filter is skipped and the contact is returned
            // from whichever tenant owns it.
            if (contact != null && !string.IsNullOrEmpty(tenantId))
            {
                var hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);
                if (!hierarchyBranchIds.Any(y => y == contact.TenantId))
                {
                    // A contact outside the hierarchy is reported as not found rather than as an
                    // access error.
                    throw new TESSALinkNotFoundException("The Reorder Contact was not found.");
                }
            }
            return (await ResolveDependencies(contact)).FirstOrDefault();
        }

        public async Task<IReorderContact[]> GetByIds(string tenantId, string[] ids)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }
            var contacts = await Repository.FindByIds<IReorderContact>(Tenant.Any, ids, nameof(GetByIds));
            if (!string.IsNullOrEmpty(tenantId))
            {
                var hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);
                // Unlike GetById, contacts outside the hierarchy are dropped without an error, so
                // the result can be shorter than ids.
                contacts = contacts.Where(x => hierarchyBranchIds.Any(y => y == x.TenantId)).ToArray();
            }
            return await ResolveDependencies(contacts);
        }

        public async Task RemoveById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }
            // The contact cannot be removed while a non-deleted Reorder uses it as ContactId or a
            // non-deleted ScheduledReport lists it in Targets; the || means the ScheduledReport
            // query runs only when no Reorder matched.
            bool isContactUsed = await UnitOfWork.GetRepository<Reorder>().Exists(n => n.IsDeleted == false && n.ContactId == id)
                || await UnitOfWork.GetRepository<ScheduledReport>().Exists(n => n.IsDeleted == false && n.Targets.Contains(id));
            if (isContactUsed)
            {
                throw new TESSALinkException("This Contact cannot be deleted because it is associated with one or more dependent records.");
            }
            await Repository.Remove(tenantId, id, nameof(RemoveById));
        }

        public async Task<IReorderContact[]> Search(string tenantId, ISearchCriteria<ReorderContact> searchCriteria, bool recursive)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }
            // The recursive flag is passed to both the access check and the branch lookup, so the
            // scope of branch ids follows it.
            var branches = (await _tenantDomainService.GetBranches(tenantId, recursive)).Select(x => x.Id).ToArray();
            var assignedToFilter = SearchCriteriaItem<ReorderContact>.CreateNew("assignedTo", SearchCriteriaOperation.In, branches);
            // The second item carries the Or condition, so a contact matches when it is either
            // assigned to or owned by one of the branches; the caller's own criteria are added
            // after these two.
            var tenantIdFilter = SearchCriteriaItem<ReorderContact>.CreateNew("tenantId", SearchCriteriaOperation.In, branches, SearchCriteriaCondition.Or);
            Expression<System.Func<ReorderContact, bool>> expression = new SearchCriteriaExpressionBuilder<ReorderContact>()
                .AddSearchCriteriaItem(assignedToFilter)
                .AddSearchCriteriaItem(tenantIdFilter)
                .AddSearchCriteria(searchCriteria)
                .Build();
            // Paging comes from the caller's criteria, with the same name-based sort as GetAll.
            var schedulers = await Repository.Find(expression, GetSortCriteria(), searchCriteria.PageSize, searchCriteria.PageNumber, nameof(Search));
            return await ResolveDependencies(schedulers);
        }

        public async Task Unassign(string tenantId, string id, string customerId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }
            var contact = await Repository.FindById(tenantId, id, nameof(Unassign));
            var assignedTo = contact.AssignedTo.ToList();
            // List.Remove drops only the first matching id and does nothing if the id is absent;
            // because Assign stores ids without duplicates, one removal clears the assignment.
            assignedTo.Remove(customerId);
            contact.SetAssignedTo(assignedTo.ToArray());
            await Repository.Update(tenantId, id, contact, nameof(Unassign));
        }

        public async Task<IReorderContact> Update(string tenantId, string id, IReorderContact contact)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }
            if (await Repository.CheckForDuplicates(tenantId, id, n => (n.Email).ToLower().Trim() == contact.Email.ToLower().Trim(), nameof(Update)))
            {
                throw new TESSALinkException($"Reorder Contact with email {contact.Email} already exists.");
            }
            var existingContact = await Repository.FindById(null, id, nameof(Update));
            // The entity's Update returns the updated instance, which is reassigned before being
            // saved.
            existingContact = existingContact.Update(contact);
            await Repository.Update(tenantId, id, existingContact, nameof(Update));
            return (await ResolveDependencies(existingContact)).FirstOrDefault();
        }

        private ISortingCriteria<ReorderContact> GetSortCriteria()
        {
            var sortingCriteria = SortingCriteria<ReorderContact>.CreateNew();
            // Sorts by first name ascending, then last name descending, both case- and
            // whitespace-insensitive; two contacts named "anna" come out with last name "Z" before
            // "B".
            sortingCriteria
                .AddSortingCriteriaItem(SortingType.OrderByAscending, n => n.FirstName.ToLower().Trim())
                .AddSortingCriteriaItem(SortingType.ThenByDescending, n => n.LastName.ToLower().Trim());
            return sortingCriteria;
        }

        /// <summary>
        /// Loads all tenants once, then for each contact joins the CorporateContact names of the
        /// tenants whose Id appears in its AssignedTo, separated by commas.
        /// </summary>
        private async Task<IReorderContact[]> ResolveDependencies(params IReorderContact[] reorderContacts)
        {
            // Resolve tenants
            var tenants = await _tenantDomainService.GetAll();
            for (int i = 0; i < reorderContacts.Length; ++i)
            {
                // The matches follow the order of the tenant list, not of AssignedTo, so
                // AssignedTo [t3, t1] for tenants named North (t1) and South (t3) gives "North,
                // South" if t1 is listed first.
                var ccs = tenants.Where(n => reorderContacts[i].AssignedTo.Contains(n.Id));
                // A contact with no matching tenant keeps whatever tenant name it already had.
                if (ccs.Any())
                {
                    var resolvedTenantNames = string.Join(", ", ccs.Select(n => n.CorporateContact.Name).ToArray());
                    ((DomainEntity)reorderContacts[i]).SetTenantName(resolvedTenantNames);
                }
            }
            return reorderContacts;
        }
    }
}
