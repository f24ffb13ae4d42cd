using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Sorting;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Tenants;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// Encapsulates all the logic for storage and retrieval of FormTypes. When instantiated
    /// by the Ignite library's ServiceProxy class, only the public interface will be exposed.
    /// </summary>
    public class FormTypeDomainService : DomainService<FormType>, IFormTypeDomainService
    {
        /// <summary>
        /// Holds a reference to the ITenantDomainService instance that was passed in the constructor.
        /// </summary>
        private readonly ITenantDomainService _tenantDomainService;

        /// <summary>
        /// Initializes an instance of FormTypeDomainService. Takes an ApplicationContext and an
        /// IDomainServiceProxy instance that will be used to get an instance of ITenantDomainService.
        /// </summary>
        /// <param name="applicationContext">An ApplicationContext instance.</param>
        /// <param name="domainServiceProxy">An IDomainServiceProxy instance.</param>
        /// <param name="applicationMode">An IApplicationMode instance.</param>
        public FormTypeDomainService(IApplicationContext applicationContext, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode) : base(applicationContext)
        {
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(applicationMode.Mode);
        }

        /// <summary>
        /// Creates and stores a new IFormType instance for a given tenant.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="formType">An IFormType instance.</param>
        /// <returns>The IFormType instance that was created.</returns>
        public async Task<IFormType> CreateNew(string tenantId, IFormType formType)
        {
            //Validate access to tenant data.
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // The new instance is built before the duplicate check but is stored only if that
            // check passes.
            FormType newFormType = FormType.CreateNew(tenantId, formType);

            // Names are compared lowercased and trimmed, so "Leak " and "leak" count as duplicates
            // within the same tenant; other tenants may reuse the name.
            if (await Repository.Exists(x => x.TenantId == tenantId && x.Name.ToLower().Trim() == formType.Name.ToLower().Trim()))
            {
                throw new TESSALinkException($"Form Type {formType.Name} already exists.");
            }

            await Repository.Add(tenantId, newFormType);

            // ResolveDependencies takes a params array, so the single item is wrapped and the
            // first result is unwrapped again.
            return (await ResolveDependencies(tenantId, newFormType)).FirstOrDefault();
        }

        /// <summary>
        /// Distributes an array of FormTypes among a list of branches specified by their tenant IDs.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="branchIds">An array of branch IDs.</param>
        /// <param name="formTypeIds">An array of FormType IDs.</param>
        public async Task Distribute(string tenantId, string[] branchIds, string[] formTypeIds)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            FormType[] formTypes = await Repository.FindByIds<FormType>(tenantId, formTypeIds);

            // The repository returns only the IDs it found, so a shorter result means at least one
            // requested ID is unknown; the whole call fails before anything is copied to a branch.
            if (formTypes.Length != formTypeIds.Length)
            {
                throw new TESSALinkNotFoundException("One or more of the Form Types provided were not found.");
            }

            foreach (string branchId in branchIds)
            {
                // Global form types are skipped because they have no tenant and are already
                // visible to every branch.
                foreach (FormType formType in formTypes.Where(x => !x.IsGlobal))
                {
                    FormType form = FormType.CreateNew(branchId, formType.Name, formType.Description, formType.RecommendedAction);

                    // Each copy goes through CreateNew, so the access check and duplicate-name
                    // check run per branch; a name already present on one branch throws and stops
                    // the loop, leaving copies already made on earlier branches in place.
                    await CreateNew(branchId, form);
                }
            }
        }

        /// <summary>
        /// Determines whether or not an IFormType instance currently exists for a given 
        /// tenant based on the specified predicate.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="predicate">The predicate to test for each element of the sequence.</param>
        /// <returns>True if the predicate returns true for any element; otherwise false.</returns>
        public async Task<bool> Exists(string tenantId, Expression<System.Func<FormType, bool>> predicate)
        {
            //Validate access to tenant data.
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            return await Repository.Exists(tenantId, predicate);
        }

        /// <summary>
        /// Gets all tenant-specific and global form types.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <returns>A collection of IFormType instances.</returns>
        public async Task<IFormType[]> GetAll(string tenantId)
        {
            //Validate access to tenant data.
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            // A null TenantId marks a global form type, so the result holds the globals plus every
            // form type owned by a branch in the caller's hierarchy.
            FormType[] formTypes = await Repository.Find(x => x.TenantId == null || hierarchyBranchIds.Contains(x.TenantId), GetSortCriteria());

            return await ResolveDependencies(tenantId, formTypes);
        }

        /// <summary>
        /// Gets an IFormType instance based on its unique ID.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="id">The IFormType instance ID.</param>
        /// <returns>An IFormType instance.</returns>
        public async Task<IFormType> GetById(string tenantId, string id)
        {
            //Validate access to tenant data.
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            FormType formType = await Repository.FindById(tenantId, id);

            return (await ResolveDependencies(tenantId, formType)).FirstOrDefault();
        }

        /// <summary>
        /// Gets an array of IFormType instances based on an array of IFormType IDs.
        /// </summary>
        /// <param name="tenantId">The tenant ID to include global form types. Specify Any to have no filtering.</param>
        /// <param name="ids">An array of IFormType instance IDs.</param>
        /// <returns>An array of IFormType instances.</returns>
        public async Task<IFormType[]> GetByIds(string tenantId, string[] ids)
        {
            //Validate access to tenant data.
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // The lookup uses Tenant.Any so global and cross-branch records are found by ID; the
            // hierarchy filter below narrows them afterwards.
            FormType[] formTypes = await Repository.FindByIds<FormType>(Tenant.Any, ids);

            // With a null or empty tenantId the filter is skipped and every requested record is
            // returned unfiltered.
            if (!string.IsNullOrEmpty(tenantId))
            {
                string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

                // Records with no TenantId are global and always kept.
                formTypes = formTypes.Where(x => string.IsNullOrEmpty(x.TenantId) || hierarchyBranchIds.Any(y => y == x.TenantId)).ToArray();
            }

            return await ResolveDependencies(tenantId, formTypes);
        }

        /// <summary>
        /// Gets an array of IFormType instances by name.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="name">The name of the IFormType instance.</param>
        /// <returns>An array of IFormType instances.</returns>
        public async Task<IFormType[]> GetByName(string tenantId, string name)
        {
            //Validate access to tenant data.
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            // Only exact, case-sensitive name matches owned by a hierarchy branch are returned;
            // global form types are not included because their null TenantId is not in the branch
            // list.
            FormType[] formTypes = await Repository.Find(tenantId, x => x.Name == name && hierarchyBranchIds.Contains(x.TenantId), GetSortCriteria());

            // An empty result is reported as not found rather than returned as an empty array.
            if (formTypes == null || formTypes.Length == 0)
            {
                throw new TESSALinkNotFoundException($"FormType {name} was not found.");
            }

            return await ResolveDependencies(tenantId, formTypes);
        }

        /// <summary>
        /// Removes an IFormType instance based on its unique ID.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="id">The IFormType instance ID.</param>
        public async Task RemoveById(string tenantId, string id)
        {
            //Validate access to tenant data.
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // Soft-deleted templates and forms do not block removal; only rows with IsDeleted
            // false count.
            bool isAssociatedToAnyFormTemplates = await UnitOfWork.GetRepository<FormTemplate>().Exists(n => n.IsDeleted == false && n.FormTypeId == id);

            // The forms query runs only when no template matched, since one dependent record is
            // enough to refuse the deletion.
            if (!isAssociatedToAnyFormTemplates)
            {
                isAssociatedToAnyFormTemplates = await UnitOfWork.GetRepository<Form>().Exists(n => n.IsDeleted == false && n.FormTypeId == id);
            }

            //Do not delete FormType if it has any association with form templates or forms.
            if (isAssociatedToAnyFormTemplates)
            {
                throw new TESSALinkException("This Form Type cannot be deleted because it is associated with one or more dependent records.");
            }

            await Repository.Remove(tenantId, id);
        }

        /// <summary>
        /// Searches the repository using the provided ISearchCriteria.
        /// </summary>
        /// <param name="tenantId">The tenant ID of the user.</param>
        /// <param name="searchCriteria">An ISearchCriteria.</param>
        /// <param name="recursive">True to search recursively; False to search only on the current tenant.</param>
        /// <returns>A paginated set containing the IFormType instances that were found.</returns>
        public async Task<IFormType[]> Search(string tenantId, ISearchCriteria<FormType> searchCriteria, bool recursive = false)
        {
            //Validate access to tenant data.
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // The IsNull item keeps global form types in the results; when tenantId is given, the
            // ContainedIn item is ORed on so the caller's branches are included as well.
            SearchCriteriaExpressionBuilder<FormType> expression = new SearchCriteriaExpressionBuilder<FormType>().AddSearchCriteria(searchCriteria)
                .AddSearchCriteriaItem("tenantId", SearchCriteriaOperation.IsNull, SearchCriteriaCondition.And);

            if (!string.IsNullOrEmpty(tenantId))
            {
                // recursive controls whether GetBranches returns only the direct branches or the
                // whole subtree, matching the recursive flag used in the access check.
                string[] tenantIds = (await _tenantDomainService.GetBranches(tenantId, recursive)).Select(x => x.Id).ToArray();

                expression = expression.AddSearchCriteriaItem("tenantId", SearchCriteriaOperation.In, tenantIds, SearchCriteriaCondition.Or);
            }

            // Paging is applied after sorting, so page boundaries follow the name-then-tenant
            // order.
            FormType[] formTypes = await Repository.Find(expression.Build(), GetSortCriteria(), searchCriteria.PageSize, searchCriteria.PageNumber);

            return await ResolveDependencies(tenantId, formTypes);
        }

        /// <summary>
        /// Updates an IFormType instance.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="id">The IFormType instance ID.</param>
        /// <param name="formType">An IFormType instance</param>
        /// <returns>The IFormType instance that was updated.</returns>
        public async Task<IFormType> Update(string tenantId, string id, IFormType formType)
        {
            //Validate access to tenant data.
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // CheckForDuplicates receives the form type's own id, which allows saving a record
            // under its current name; the name comparison is lowercased and trimmed as in
            // CreateNew.
            if (await Repository.CheckForDuplicates(Tenant.Any, id, x => x.TenantId == tenantId && x.Name.ToLower().Trim() == formType.Name.ToLower().Trim()))
            {
                throw new TESSALinkException($"Form Type {formType.Name} already exists.");
            }

            FormType existingFormType = await Repository.FindById(tenantId, id);

            // Update returns the instance to store, so the returned value replaces the local
            // reference.
            existingFormType = existingFormType.Update(formType);

            await Repository.Update(tenantId, existingFormType.Id, existingFormType);

            return (await ResolveDependencies(tenantId, existingFormType)).FirstOrDefault();
        }

        /// <summary>
        /// Creates and returns a standard set of sorting criteria for the current model
        /// by Name, Tenant ID.
        /// </summary>
        /// <returns>A standard set of sorting criteria.</returns>
        private ISortingCriteria<FormType> GetSortCriteria()
        {
            SortingCriteria<FormType> criteria = SortingCriteria<FormType>.CreateNew();

            // Sorting by the lowercased, trimmed name matches how duplicate names are detected;
            // TenantId breaks ties when the same name exists on several tenants.
            criteria.AddSortingCriteriaItem(SortingType.OrderByAscending, n => n.Name.ToLower().Trim());
            criteria.AddSortingCriteriaItem(SortingType.ThenByAscending, n => n.TenantId);

            return criteria;
        }

        /// <summary>
        /// Resolves references to tenant for form types.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="formTypes">An array of IFormType instances.</param>
        /// <returns>An array of resolved IFormType instances.</returns>
        private async Task<IFormType[]> ResolveDependencies(string tenantId, params IFormType[] formTypes)
        {
            // The full recursive subtree is loaded so a form type owned by any descendant branch
            // gets its tenant name.
            ITenant[] tenantHierarchy = await _tenantDomainService.GetBranches(tenantId, true);

            // GroupJoin keeps every form type even when no tenant matches, so global form types
            // and those outside the loaded hierarchy pass through without a tenant name.
            formTypes = formTypes.GroupJoin(tenantHierarchy, (formType) => ((FormType)formType).TenantId, (tenant) => tenant.Id, (formType, tenants) =>
            {
                if (!tenants.Any())
                {
                    return formType;
                }

                // SingleOrDefault assumes tenant IDs are unique in the hierarchy; a repeated ID
                // would throw.
                return (FormType)((FormType)formType).SetTenantName(tenants.SingleOrDefault().CorporateContact.Name);

            }).ToArray();

            return formTypes;
        }
    }
}
