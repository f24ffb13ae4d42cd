/*
 * Manages tenant records: creating, updating and deleting them, linking customer tenants to their
 * parents through CustomerOf, walking head-office branch hierarchies through Branches, keeping
 * opt-in id lists, and searching or projecting tenants. Most customer operations first check
 * access with IsTenantOnMyBranchHierarchy, which goes through GetHierarchyBranchIds, GetBranches
 * and InternalGetBranches over the cached list from GetAll. Writes call ClearItemFromCache, so the
 * next GetAll reloads from the repository. GetById fills in derived values such as branch objects,
 * parent objects and add-on flags. Customer reads set a tenant name built from the parent names
 * found in the caller's hierarchy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.Licenses;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Users;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// Repository, UnitOfWork, CurrentUser, ApplicationOptions and the cache helpers are inherited
    /// from the DomainService base and are used throughout without being declared here.
    /// </summary>
    public class TenantDomainService : DomainService<Tenant, TenantProjection>, ITenantDomainService
    {
        /// <summary>
        /// Only Update uses this, to turn off the certificate-download preference when a tenant
        /// stops being a CertNet customer.
        /// </summary>
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;

        public TenantDomainService(ITenantPreferencesDomainService tenantPreferencesDomainService, IApplicationContext applicationContext) :
            base(applicationContext)
        {
            // A null dependency is rejected at construction with a TESSALinkException that carries
            // the parameter name.
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException(nameof(tenantPreferencesDomainService));
        }

        /// <summary>
        /// Makes customerId a customer of id by adding id to the customer's parent list; the
        /// caller's hierarchy must contain id. Because the write goes through Update, the
        /// branch-uniqueness check and the CertNet preference step also run for the customer. The
        /// returned tenant carries the tenant name that ResolveCustomerDependencies builds from
        /// id's hierarchy.
        /// </summary>
        public async Task<ITenant> AssignCustomer(string id, string customerId)
        {
            if (!await IsTenantOnMyBranchHierarchy(id))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var tenant = await Repository.FindById(Tenant.Any, customerId, nameof(AssignCustomer));

            tenant.AddParentTenant(id);
            var result = await Update(customerId, tenant);
            ClearItemFromCache();
            return (await ResolveCustomerDependencies(id, result)).FirstOrDefault();
        }

        /// <summary>
        /// Loads through GetById so dependency values are filled, empties the branch list on the
        /// entity and saves it through Update.
        /// </summary>
        public async Task ClearBranches(string tenantId)
        {
            if (!await IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var tenant = await GetById(tenantId);

            tenant.ClearBranches();

            await Update(tenantId, tenant);
        }

        public void ClearCache()
        {
            base.ClearItemFromCache();
        }

        /// <summary>
        /// Rejects the new tenant if any tenant in the cached list already claims one of its branch
        /// ids. For example, if H has Branches [b1] and the new tenant lists [b1, b2], the call
        /// throws. Because the check reads GetAll, it only sees what the cache currently holds.
        /// </summary>
        public async Task<ITenant> CreateNew(ITenant tenant)
        {
            if (tenant.Branches != null && (await GetAll()).Any(x => x.Branches != null && x.Branches.Any(y => tenant.Branches.Contains(y))))
            {
                throw new TESSALinkException("This tenant contains branches that are already branches of a different tenant.");
            }

            // Tenant.CreateNew builds the stored entity, and its Id, not anything on the incoming
            // object, becomes the repository key.
            var newTenant = Tenant.CreateNew(tenant);

            await Repository.Add(newTenant.Id, newTenant, nameof(CreateNew));
            // Clearing the cache lets GetAll and the hierarchy lookups see the new tenant.
            ClearItemFromCache();
            return newTenant;
        }

        /// <summary>
        /// Preconditions, checked in order: the caller's hierarchy contains id, the customer lists
        /// id in CustomerOf, and no existing customer of id has the same corporate name after
        /// trimming and lower-casing, so " Acme " and "acme" collide. The record is stored through
        /// CreateNew, so the branch check applies as well.
        /// </summary>
        public async Task<ITenant> CreateNewCustomer(string id, ITenant customer)
        {
            if (!await IsTenantOnMyBranchHierarchy(id))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            if (!customer.CustomerOf.Contains(id))
            {
                throw new TESSALinkException($"Tenant {id} must be parent of tenant {customer.CorporateContact.Name}.");
            }

            if (await Repository.Exists(n => n.CustomerOf.Any(x => x == id) && n.CorporateContact.Name.Trim().ToLower() == customer.CorporateContact.Name.Trim().ToLower()))
            {
                throw new TESSALinkException($"Customer {customer.CorporateContact.Name} already exists.");
            }

            var result = await CreateNew(customer);
            var results = await ResolveCustomerDependencies(id, result);
            ClearItemFromCache();
            return results.FirstOrDefault();
        }

        /// <summary>
        /// AddReorderContact returns the entity to save. Saving through Update runs the branch
        /// check and the CertNet preference step.
        /// </summary>
        public async Task<ITenant> CreateNewReorderContact(string id, Contact contact)
        {
            var tenant = await Repository.FindById(null, id, nameof(CreateNewReorderContact));

            tenant = tenant.AddReorderContact(contact);

            return await Update(id, tenant);
        }

        /// <summary>
        /// The whole tenant list, sorted by lower-cased corporate name, is cached for the large
        /// caching interval. The hierarchy and branch logic reads from this list, so it only
        /// reflects changes made after the last ClearItemFromCache.
        /// </summary>
        public async Task<ITenant[]> GetAll()
        {
            return await GetResultFromCache(ApplicationOptions.MemoryCacheOptions.CachingTimeinMinutesLarge, async () =>
                await Repository.GetAll(x => x.CorporateContact.Name.ToLower(), nameof(GetAll)));
        }

        /// <summary>
        /// The raw query returns only the id, corporate name and licensed flag for each non-deleted
        /// tenant, ordered by name. The bucket placeholder and $type are not bound in this method,
        /// and the empty argument array supplies no values.
        /// </summary>
        public async Task<TenantCompact[]> GetAllCompact()
        {
            return (await Repository.Query($@"SELECT meta().id, {{ 'corporateContact' : {{ 'name': `Extent1`.corporateContact.name }}, 'isLicensed': `Extent1`.isLicensed }} AS contents
                            FROM `[bucketName]` as `Extent1`
                            WHERE `Extent1`.`type` = $type AND NOT `Extent1`.`isDeleted`
                            ORDER BY `Extent1`.corporateContact.name", new object[] { }))
                .Select(n => new TenantCompact(n.Id, n.CorporateContact?.Name, n.IsLicensed)).ToArray();
        }

        /// <summary>
        /// Without recursive, the result is only the tenant itself: one element, or empty if it is
        /// not found. With recursive, the cached list is walked by InternalGetBranches without
        /// customers. The result then includes the tenant and all nested branches, sorted by name.
        /// </summary>
        public async Task<ITenant[]> GetBranches(string tenantId, bool recursive = false)
        {
            if (string.IsNullOrEmpty(tenantId))
            {
                return new ITenant[] { };
            }

            if (!recursive)
            {
                var tenant = await GetById(tenantId);

                return tenant != null ? new ITenant[] { tenant } : new ITenant[] { };
            }

            var tenants = await GetAll();

            return InternalGetBranches(tenantId, tenants)
                .OrderBy(x => x.CorporateContact.Name).ToArray();
        }

        /// <summary>
        /// GetById is the only method in this class that calls ResolveDependencies. Tenants from
        /// GetByIds or direct repository reads come back without branch objects, parent objects or
        /// add-on flags.
        /// </summary>
        public async Task<ITenant> GetById(string id)
        {
            var tenant = await Repository.FindById(null, id, nameof(GetById));

            return tenant == null ? tenant : (await ResolveDependencies(tenant)).FirstOrDefault();
        }

        public async Task<ITenant[]> GetByIds(string[] ids)
        {
            var result = await Repository.FindByIds<Tenant>(null, ids, nameof(GetByIds));

            return result;
        }

        /// <summary>
        /// The filter matches the name exactly, including case and spaces; only the ordering is
        /// normalised. A null or empty result throws a not-found exception instead of returning an
        /// empty array.
        /// </summary>
        public async Task<ITenant[]> GetByName(string name)
        {
            var result = await Repository.Find(x => x.CorporateContact.Name == name,
                x => x.CorporateContact.Name.Trim().ToLower(), null, null, nameof(GetByName));

            return result == null || result.Length == 0 ?
                throw new TESSALinkNotFoundException($"Tenant {name} was not found.") :
                result;
        }

        /// <summary>
        /// Returns null, not an empty array, when the tenant is not a head office. Otherwise it
        /// loads one level of listed branch ids without resolving their dependencies.
        /// </summary>
        public async Task<ITenant[]> GetChildBranches(string tenantId)
        {
            var tenant = await GetById(tenantId);

            return tenant.IsHeadOffice ? await GetByIds(tenant.Branches) : null;
        }

        /// <summary>
        /// The customer must list id's tenant in its CustomerOf. Otherwise a not-found exception is
        /// thrown, even though the record exists.
        /// </summary>
        public async Task<ITenant> GetCustomerById(string id, string customerId)
        {
            if (!await IsTenantOnMyBranchHierarchy(id))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var tenant = await Repository
                .FindById(Tenant.Any, id, nameof(GetCustomerById));
            var customer = await Repository.FindById(Tenant.Any, customerId, nameof(GetCustomerById));

            if (customer.CustomerOf != null && customer.CustomerOf.Contains(tenant.Id))
            {
                return (await ResolveCustomerDependencies(id, customer)).FirstOrDefault();
            }
            else
            {
                throw new TESSALinkNotFoundException($"Customer {customerId} was not found.");
            }
        }

        /// <summary>
        /// Reads the repository directly rather than the cache, looking for tenants whose
        /// CustomerOf contains id, ordered by normalised name. An id that passes the access check
        /// but is not found gives an empty array.
        /// </summary>
        public async Task<ITenant[]> GetCustomers(string id)
        {
            if (!await IsTenantOnMyBranchHierarchy(id))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var tenant = await Repository.FindById(Tenant.Any, id, nameof(GetCustomers));
            if (tenant == null)
            {
                return new ITenant[] { };
            }

            var customers = await Repository
                .Find(x => x.CustomerOf != null && x.CustomerOf.Contains(tenant.Id),
                x => x.CorporateContact.Name.Trim().ToLower(), null, null, nameof(GetCustomers));

            return await ResolveCustomerDependencies(id, customers);
        }

        /// <summary>
        /// Same walk as a recursive GetBranches but with loadCustomers set, so customers of the
        /// tenant and of each nested branch are included.
        /// </summary>
        public async Task<ITenant[]> GetCustomersAndBranches(string tenantId)
        {
            var tenants = await GetAll();
            return InternalGetBranches(tenantId, tenants, true)
                .OrderBy(x => x.CorporateContact.Name).ToArray();
        }

        /// <summary>
        /// Adds to the branches-and-customers walk every tenant that shares an eco circle with
        /// tenantId.
        /// </summary>
        public async Task<ITenant[]> GetCustomersBranchesAndEcoCircleParticipants(string tenantId)
        {
            var tenants = await GetAll();

            var branches = InternalGetBranches(tenantId, tenants, true).ToList();

            var ecoCircles = await UnitOfWork.GetRepository<EcoCircle>().GetAll(nameof(GetCustomersBranchesAndEcoCircleParticipants));

            // For each eco circle with an association to tenantId, this gathers every associated
            // tenant id plus the circle's own TenantId. For example, a circle owned by T9 with
            // associations [tenantId, T5] gives [tenantId, T5, T9].
            var ecoCircleTenantIds = ecoCircles.Where(x => x.TenantAssociations != null && x.TenantAssociations.Any() &&
                x.TenantAssociations.Any(y => y.TenantId == tenantId))
                .SelectMany(x => x.TenantAssociations)
                .Select(x => x.TenantId)
                .Union(ecoCircles.Where(x => x.TenantAssociations != null && x.TenantAssociations.Any() &&
                x.TenantAssociations.Any(y => y.TenantId == tenantId)).Select(x => x.TenantId)).Distinct().ToArray();

            // These come from GetByIds, so they carry no resolved dependencies, and tenantId's own
            // record is among them.
            var otherEcoCircleTenants = await GetByIds(ecoCircleTenantIds);

            // Union and Distinct merge the two lists using the tenants' equality, then the result
            // is sorted by name.
            return branches.Union(otherEcoCircleTenants).Distinct().OrderBy(x => x.CorporateContact.Name).ToArray();
        }

        /// <summary>
        /// For head office H with branches B1 and B2, this returns [H, B1, B2] in name order. An id
        /// missing from the cache returns [tenantId] alone, and a null or empty id returns an empty
        /// array.
        /// </summary>
        public async Task<string[]> GetHierarchyBranchIds(string tenantId)
        {
            if (string.IsNullOrEmpty(tenantId))
            {
                return new string[] { };
            }

            var branches = await GetBranches(tenantId, true);

            return branches.Length == 0 ? new string[] { tenantId } : branches.Select(x => x.Id).ToArray();
        }

        /// <summary>
        /// Loads through GetById and then fetches the tenants listed in CustomerOf. An empty or
        /// null list gives an empty array.
        /// </summary>
        public async Task<ITenant[]> GetParentTenants(string id)
        {
            var tenant = await GetById(id);

            if (tenant.CustomerOf != null && tenant.CustomerOf.Any())
            {
                return await Repository.FindByIds<Tenant>(Tenant.Any, tenant.CustomerOf, nameof(GetParentTenants));
            }
            else
            {
                return new ITenant[] { };
            }
        }

        public async Task<IContact> GetPrimaryReorderContact(string id)
        {
            var tenant = await Repository.FindById(null, id, nameof(GetPrimaryReorderContact));

            return tenant.GetPrimaryReorderContact();
        }

        /// <summary>
        /// Mirrors GetBranches but returns projections; the tenants are cast, not re-queried.
        /// </summary>
        public async Task<ITenantProjection[]> GetProjectedBranches(string tenantId, bool recursive = false)
        {
            if (string.IsNullOrEmpty(tenantId))
            {
                return new ITenantProjection[] { };
            }

            if (!recursive)
            {
                var tenant = await GetById(tenantId);

                return tenant != null ? new ITenantProjection[] { tenant } : new ITenantProjection[] { };
            }

            var tenants = await GetAll();

            return InternalGetBranches(tenantId, tenants)
                .OrderBy(x => x.CorporateContact.Name).Cast<ITenantProjection>().ToArray();
        }

        /// <summary>
        /// Mirrors GetCustomers, but works on projections and sets tenant names on them.
        /// </summary>
        public async Task<ITenantProjection[]> GetProjectedCustomers(string id)
        {
            if (!await IsTenantOnMyBranchHierarchy(id))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var tenant = await Repository.FindById(Tenant.Any, id, nameof(GetProjectedCustomers));

            if (tenant == null)
            {
                return new ITenantProjection[] { };
            }

            var customers = await Repository
                .Find(x => x.CustomerOf != null && x.CustomerOf.Contains(tenant.Id),
                x => x.CorporateContact.Name.Trim().ToLower(), null, null, nameof(GetProjectedCustomers));

            return await ResolveCustomerProjectionDependencies(id, customers);
        }

        public async Task<ITenantProjection[]> GetProjectedCustomersAndBranches(string tenantId)
        {
            var tenants = await GetAll();
            return InternalGetBranches(tenantId, tenants, true)
                .OrderBy(x => x.CorporateContact.Name).Cast<ITenantProjection>().ToArray();
        }

        public async Task<IContact[]> GetReorderContacts(string id)
        {
            var tenant = await Repository.FindById(null, id, nameof(GetReorderContacts));

            return tenant.ReorderContacts;
        }

        /// <summary>
        /// A null or empty tenantId always passes. Otherwise, tenantId must be the current user's
        /// tenant or one of its nested branches; customers are not part of this set. For example,
        /// if the user belongs to H with branch B1, then B1 passes but a customer C of H fails
        /// unless C is also a branch.
        /// </summary>
        public async Task<bool> IsTenantOnMyBranchHierarchy(string tenantId, bool recursive = false)
        {
            if (string.IsNullOrEmpty(tenantId))
            {
                return true;
            }

            return (await GetHierarchyBranchIds(CurrentUser.TenantId)).Contains(tenantId);
        }

        /// <summary>
        /// A null list is treated as empty, and Distinct keeps a single copy, so opting in twice
        /// leaves the list unchanged. The save goes through Update, so the branch check and the
        /// CertNet step run too.
        /// </summary>
        public async Task<ITenant> OptInAttribute(string tenantId, string attributeId)
        {
            var tenant = await Repository.FindById(Tenant.Any, tenantId, nameof(OptInAttribute));

            var attributes = (tenant.Attributes != null ? tenant.Attributes.ToList() : new List<string>());
            attributes.Add(attributeId);

            tenant.Attributes = attributes.Distinct().ToArray();

            return await Update(tenant.Id, tenant);
        }

        public async Task<ITenant> OptInManufacturer(string tenantId, string manufacturerId)
        {
            var tenant = await Repository.FindById(Tenant.Any, tenantId, nameof(OptInManufacturer));

            var manufacturers = (tenant.Manufacturers != null ? tenant.Manufacturers.ToList() : new List<string>());
            manufacturers.Add(manufacturerId);

            tenant.Manufacturers = manufacturers.Distinct().ToArray();

            return await Update(tenant.Id, tenant);
        }

        public async Task<ITenant> OptInStatus(string tenantId, string statusId)
        {
            var tenant = await Repository.FindById(Tenant.Any, tenantId, nameof(OptInStatus));

            var customStatuses = (tenant.CustomStatuses != null ? tenant.CustomStatuses.ToList() : new List<string>());
            customStatuses.Add(statusId);

            tenant.CustomStatuses = customStatuses.Distinct().ToArray();

            return await Update(tenant.Id, tenant);
        }

        public async Task<ITenant> OptInTag(string tenantId, string tagId)
        {
            var tenant = await Repository.FindById(Tenant.Any, tenantId, nameof(OptInTag));

            var tags = (tenant.Tags != null ? tenant.Tags.ToList() : new List<string>());
            tags.Add(tagId);

            tenant.Tags = tags.Distinct().ToArray();

            return await Update(tenant.Id, tenant);
        }

        /// <summary>
        /// Removes every occurrence of the id; an id that is not present leaves the list unchanged.
        /// A null list is stored back as an empty array.
        /// </summary>
        public async Task<ITenant> OptOutAttribute(string tenantId, string attributeId)
        {
            var tenant = await Repository.FindById(Tenant.Any, tenantId, nameof(OptOutAttribute));

            var attributes = (tenant.Attributes != null ? tenant.Attributes.ToList() : new List<string>());
            attributes = attributes.Where(n => n != attributeId).ToList();

            tenant.Attributes = attributes.Distinct().ToArray();

            return await Update(tenant.Id, tenant);
        }

        /// <summary>
        /// OptOutCustomStatus and OptOutStatus both act on CustomStatuses in the same way.
        /// </summary>
        public async Task<ITenant> OptOutCustomStatus(string tenantId, string customStatusId)
        {
            var tenant = await Repository.FindById(Tenant.Any, tenantId, nameof(OptOutCustomStatus));

            var customStatuses = (tenant.CustomStatuses != null ? tenant.CustomStatuses.ToList() : new List<string>());
            customStatuses = customStatuses.Where(n => n != customStatusId).ToList();

            tenant.CustomStatuses = customStatuses.Distinct().ToArray();

            return await Update(tenant.Id, tenant);
        }

        public async Task<ITenant> OptOutManufacturer(string tenantId, string manufacturerId)
        {
            var tenant = await Repository.FindById(Tenant.Any, tenantId, nameof(OptOutManufacturer));

            var manufacturers = (tenant.Manufacturers != null ? tenant.Manufacturers.ToList() : new List<string>());
            manufacturers = manufacturers.Where(n => n != manufacturerId).ToList();

            tenant.Manufacturers = manufacturers.Distinct().ToArray();

            return await Update(tenant.Id, tenant);
        }

        public async Task<ITenant> OptOutStatus(string tenantId, string statusId)
        {
            var tenant = await Repository.FindById(Tenant.Any, tenantId, nameof(OptOutStatus));

            var customStatuses = (tenant.CustomStatuses != null ? tenant.CustomStatuses.ToList() : new List<string>());
            customStatuses = customStatuses.Where(n => n != statusId).ToList();

            tenant.CustomStatuses = customStatuses.Distinct().ToArray();

            return await Update(tenant.Id, tenant);
        }

        public async Task<ITenant> OptOutTag(string tenantId, string tagId)
        {
            var tenant = await Repository.FindById(Tenant.Any, tenantId, nameof(OptOutTag));

            var tags = (tenant.Tags != null ? tenant.Tags.ToList() : new List<string>());
            tags = tags.Where(n => n != tagId).ToList();

            tenant.Tags = tags.Distinct().ToArray();

            return await Update(tenant.Id, tenant);
        }

        /// <summary>
        /// Projects without paging: page size and number are passed as null, with results ordered
        /// by normalised name.
        /// </summary>
        public async Task<ITenantProjection[]> Project(Expression<Func<TenantProjection, bool>> expression)
        {
            return await Repository.Project(expression, x => x.CorporateContact.Name.Trim().ToLower(), null, null, nameof(Project));
        }

        /// <summary>
        /// The criteria become a predicate, and their PageSize and PageNumber page the projection.
        /// </summary>
        public async Task<ITenantProjection[]> Project(ISearchCriteria<TenantProjection> searchCriteria)
        {
            Expression<Func<TenantProjection, bool>> predicate = new SearchCriteriaExpressionBuilder<TenantProjection>().AddSearchCriteria(searchCriteria).Build();
            return await Repository.Project(predicate, x => x.CorporateContact.Name.Trim().ToLower(), searchCriteria.PageSize, searchCriteria.PageNumber, nameof(Project));
        }

        /// <summary>
        /// Changes the caller's searchCriteria by adding a customerOf-in condition over the branch
        /// ids of id: only [id] when not recursive, or id plus its nested branches when recursive.
        /// With includeMyTenant, a tenantId-equals-id item is added with an Or condition. Paging is
        /// applied before the tenant names are resolved.
        /// </summary>
        public async Task<ITenantProjection[]> ProjectCustomers(string id, ISearchCriteria<TenantProjection> searchCriteria, bool includeMyTenant = false,
            bool recursive = false)
        {
            if (!await IsTenantOnMyBranchHierarchy(id))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var branches = await GetBranches(id, recursive);

            // An empty id passes the access check and makes GetBranches return nothing, so this
            // list is empty.
            searchCriteria.AddItem("customerOf", SearchCriteriaOperation.In, branches.Select(x => x.Id).ToArray());

            if (includeMyTenant)
            {
                searchCriteria.AddItem("tenantId", SearchCriteriaOperation.Equal, id, null, SearchCriteriaCondition.Or);
            }

            Expression<Func<TenantProjection, bool>> predicate = new SearchCriteriaExpressionBuilder<TenantProjection>().AddSearchCriteria(searchCriteria).Build();
            var customers = await Repository.Project(predicate, x => x.CorporateContact.Name.Trim().ToLower(), searchCriteria.PageSize, searchCriteria.PageNumber, nameof(ProjectCustomers));

            return await ResolveCustomerProjectionDependencies(id, customers);
        }

        /// <summary>
        /// Checks run in order: assets, then users, then licenses. The || means each later query
        /// runs only when the earlier ones found nothing. Any non-deleted asset whose TenantId or
        /// OwnerId is id, or any non-deleted user or license of id, blocks the removal.
        /// </summary>
        public async Task RemoveById(string id)
        {
            var entityExistsAsAssetOwner = await UnitOfWork.GetRepository<Asset>().Exists(n => n.IsDeleted == false && (n.TenantId == id || n.OwnerId == id));
            var entityExistsAsUser = entityExistsAsAssetOwner ||
                await UnitOfWork.GetRepository<User>().Exists(n => n.IsDeleted == false && n.TenantId == id);

            var entityExistsAsLicenseCertifier = entityExistsAsUser ||
                await UnitOfWork.GetRepository<License>().Exists(n => n.IsDeleted == false && n.TenantId == id);

            if (entityExistsAsLicenseCertifier)
            {
                throw new TESSALinkException("This Tenant cannot be deleted because it is associated with one or more dependent records.");
            }

            await Repository.Remove(null, id, nameof(RemoveById));

            // Clearing the cache drops the removed tenant from GetAll and from the hierarchy
            // lookups.
            ClearItemFromCache();
        }

        public async Task<ITenant> RemoveReorderContact(string id, Contact contact)
        {
            var tenant = await Repository.FindById(null, id, nameof(RemoveReorderContact));

            tenant = tenant.RemoveReorderContact(contact);

            return await Update(id, tenant);
        }

        /// <summary>
        /// The predicate comes from the criteria, with paging from PageSize and PageNumber, and
        /// results ordered by normalised name. Tenant names are not resolved.
        /// </summary>
        public async Task<ITenant[]> Search(ISearchCriteria<Tenant> searchCriteria)
        {
            Expression<Func<Tenant, bool>> predicate = new SearchCriteriaExpressionBuilder<Tenant>().AddSearchCriteria(searchCriteria).Build();
            return await Repository.Find(predicate, x => x.CorporateContact.Name.Trim().ToLower(), searchCriteria.PageSize, searchCriteria.PageNumber, nameof(Search));
        }

        /// <summary>
        /// Same criteria changes and paging as ProjectCustomers, but returns full tenants with
        /// their tenant names resolved against id's hierarchy.
        /// </summary>
        public async Task<ITenant[]> SearchCustomers(string id, ISearchCriteria<Tenant> searchCriteria, bool includeMyTenant = false,
            bool recursive = false)
        {
            if (!await IsTenantOnMyBranchHierarchy(id))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var branches = await GetBranches(id, recursive);

            searchCriteria.AddItem("customerOf", SearchCriteriaOperation.In, branches.Select(x => x.Id).ToArray());

            if (includeMyTenant)
            {
                searchCriteria.AddItem("tenantId", SearchCriteriaOperation.Equal, id, null, SearchCriteriaCondition.Or);
            }

            Expression<Func<Tenant, bool>> predicate = new SearchCriteriaExpressionBuilder<Tenant>().AddSearchCriteria(searchCriteria).Build();
            var customers = await Repository.Find(predicate, x => x.CorporateContact.Name.Trim().ToLower(), searchCriteria.PageSize, searchCriteria.PageNumber, nameof(SearchCustomers));

            return await ResolveCustomerDependencies(id, customers);
        }

        public async Task<ITenant[]> SearchOnlyParents(ISearchCriteria<Tenant> searchCriteria)
        {
            // Adds to the caller's criteria a condition that compares customerOf with an empty
            // array, before the predicate is built.
            searchCriteria.AddItem("customerOf", SearchCriteriaOperation.Equal, new string[] { });

            Expression<Func<Tenant, bool>> predicate = new SearchCriteriaExpressionBuilder<Tenant>().AddSearchCriteria(searchCriteria).Build();
            return await Repository.Find(predicate, x => x.CorporateContact.Name.Trim().ToLower(), searchCriteria.PageSize, searchCriteria.PageNumber,
                nameof(SearchOnlyParents));
        }

        /// <summary>
        /// Returns the object loaded by GetById and changed here, not the object that Update
        /// returns.
        /// </summary>
        public async Task<ITenant> SetAsLicensed(string tenantId)
        {
            var tenant = await GetById(tenantId);

            tenant.SetAsLicensed();

            await Update(tenantId, tenant);
            return tenant;
        }

        public async Task<ITenant> SetAsUnlicensed(string tenantId)
        {
            var tenant = await GetById(tenantId);

            tenant.SetAsUnlicensed();

            await Update(tenantId, tenant);
            return tenant;
        }

        /// <summary>
        /// Unassigning is blocked only by a non-deleted asset of tenant id that is owned by
        /// customerId. Other assets, users and licenses do not block it.
        /// </summary>
        public async Task<ITenant> UnassignCustomer(string id, string customerId)
        {
            if (!await IsTenantOnMyBranchHierarchy(id))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var entityExistsAsAssetOwner = await UnitOfWork.GetRepository<Asset>()
                .Exists(n => n.IsDeleted == false && n.TenantId == id && n.OwnerId == customerId);

            if (entityExistsAsAssetOwner)
            {
                throw new TESSALinkException("This Customer cannot be unassigned because it is associated with " +
                    "one or more dependent records.");
            }

            var tenant = await Repository.FindById(Tenant.Any, customerId, nameof(UnassignCustomer));

            tenant.RemoveParentTenant(id);

            // The cache is cleared before saving, and Update clears it again after it writes.
            ClearItemFromCache();

            var result = await Update(customerId, tenant);
            return (await ResolveCustomerDependencies(id, result)).FirstOrDefault();
        }

        /// <summary>
        /// The branch check skips the tenant being saved (id != x.Id), so saving a tenant with its
        /// own branches passes. The check fails only when another tenant already lists one of the
        /// same branch ids.
        /// </summary>
        public async Task<ITenant> Update(string id, ITenant tenant)
        {
            if (tenant.Branches != null && (await GetAll()).Any(x => id != x.Id && x.Branches != null && x.Branches.Any(y => tenant.Branches.Contains(y))))
            {
                throw new TESSALinkException("This tenant contains branches that are already branches of a different tenant.");
            }

            var existingTenant = await Repository.FindById(Tenant.Any, id, nameof(Update));

            // True only when the flag goes from true to false: the values differ and the new value
            // is false.
            if (existingTenant.IsCertNetCustomer != tenant.IsCertNetCustomer && !tenant.IsCertNetCustomer)
            {
                // if isCertNetCustomer is false remove "AllowCertCheckUsersToDownloadCertificates" preference.
                var preferences = await _tenantPreferencesDomainService.GetByTenant(id);

                // The preference is changed and saved only if it is currently on. The cast to
                // TenantPreferences is what gives access to the setter.
                if (preferences.AllowCertCheckUsersToDownloadCertificates)
                {
                    ((TenantPreferences)preferences).SetAllowCertCheckUsersToDownloadCertificates(false);
                    await _tenantPreferencesDomainService.Update(id, preferences.Id, preferences);
                }
            }

            // Entity Update merges the incoming values onto the stored record. Its return value is
            // what gets written and returned.
            existingTenant = existingTenant.Update(tenant);

            await Repository.Update(Tenant.Any, id, existingTenant, nameof(Update));
            ClearItemFromCache();
            return existingTenant;
        }

        /// <summary>
        /// Writes straight to the repository, so Update's branch check and CertNet preference step
        /// do not run. The cache is still cleared.
        /// </summary>
        public async Task<ITenant> UpdateCorporateContact(string id, Contact contact)
        {
            var existingTenant = await Repository.FindById(Tenant.Any, id, nameof(UpdateCorporateContact));

            existingTenant = existingTenant.UpdateCorporateContact(contact);

            await Repository.Update(Tenant.Any, id, existingTenant, nameof(UpdateCorporateContact));
            ClearItemFromCache();
            return existingTenant;
        }

        public async Task<ITenant> UpdateCustomer(string id, string customerId, ITenant customer)
        {
            if (!await IsTenantOnMyBranchHierarchy(id))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // Looks for a clash among customers of id, comparing names after lower-casing and
            // trimming, with customerId passed to the repository's duplicate check.
            if (await Repository.CheckForDuplicates(Tenant.Any, customerId, x =>
                x.CustomerOf.Any(n => n == id) && x.CorporateContact.Name.ToLower().Trim() == customer.CorporateContact.Name.ToLower().Trim(), nameof(UpdateCustomer)))
            {
                throw new TESSALinkException($"Customer {customer.CorporateContact.Name} already exists.");
            }

            var tenant = await Repository.FindById(Tenant.Any, id, nameof(UpdateCustomer));

            var customerEntity = await Repository.FindById(Tenant.Any, customerId, nameof(UpdateCustomer));

            // The customer must list id's tenant. The write then goes straight to the repository,
            // so Update's branch check and preference step do not run for customers edited here.
            if (customerEntity.CustomerOf != null && customerEntity.CustomerOf.Contains(tenant.Id))
            {
                customerEntity = customerEntity.Update(customer);

                await Repository.Update(Tenant.Any, customerId, customerEntity, nameof(UpdateCustomer));

                ClearItemFromCache();

                var results = await ResolveCustomerDependencies(id, customerEntity);

                return results.FirstOrDefault();
            }
            else
            {
                throw new TESSALinkNotFoundException($"Customer {customerId} was not found.");
            }
        }

        /// <summary>
        /// Works only on the tenants array passed in, and adds the tenant itself first. With
        /// loadCustomers, it also adds every tenant whose CustomerOf contains tenantId. It recurses
        /// through head-office branches and assumes the Branches links contain no cycle, since
        /// nothing here stops a revisit.
        /// </summary>
        private ITenant[] InternalGetBranches(string tenantId, ITenant[] tenants, bool loadCustomers = false)
        {
            var result = new List<ITenant>();
            var tenant = tenants.FirstOrDefault(x => x.Id == tenantId);

            if (tenant == null)
            {
                return result.ToArray();
            }

            result.Add(tenant);

            if (loadCustomers)
            {
                var customers = tenants.Where(x => x.CustomerOf != null && x.CustomerOf.Any() && x.CustomerOf.Contains(tenantId));
                result.AddRange(customers);
            }

            if (tenant.IsHeadOffice)
            {
                // Children are the entries in the list whose Id appears in this head office's
                // Branches. Branch ids with no matching tenant are skipped.
                var children = tenants.Where(x => tenant.Branches != null && tenant.Branches.Any() && tenant.Branches.Contains(x.Id));
                result.AddRange(children);

                foreach (var child in children)
                {
                    var branchId = child.Id;

                    var childTenants = InternalGetBranches(branchId, tenants, loadCustomers);

                    result.AddRange(childTenants);

                    if (loadCustomers)
                    {
                        // With loadCustomers, the recursive call has already added all customers
                        // of this branch, so unlicensed ones appear twice. For example, with H,
                        // branch B1, licensed C1 and unlicensed C2, the list before Distinct is H,
                        // B1, B1, C1, C2, C2.
                        var unlicensedCustomers = tenants.Where(x => !x.IsLicensed && x.CustomerOf != null && x.CustomerOf.Any() && x.CustomerOf.Contains(branchId));
                        result.AddRange(unlicensedCustomers);
                    }
                }
            }

            // Distinct collapses repeats of the same tenant object, giving H, B1, C1 and C2 in the
            // example above.
            return result.Distinct().ToArray();
        }

        /// <summary>
        /// Each customer's tenant name becomes the comma-joined names of its parents that lie in
        /// tenantId's recursive hierarchy. For example, CustomerOf [A, X], where only A ("North")
        /// is in the hierarchy, gives "North". Each customer must have a non-null CustomerOf and
        /// must be a DomainEntity for the cast to succeed.
        /// </summary>
        private async Task<ITenant[]> ResolveCustomerDependencies(string tenantId, params ITenant[] customers)
        {
            var tenants = await GetBranches(tenantId, true);

            for (var i = 0; i < customers.Length; i++)
            {
                var customerOf = string.Join(", ", (from n in tenants
                                                    where customers[i].CustomerOf.Contains(n.Id)
                                                    select n.CorporateContact.Name));
                ((DomainEntity)customers[i]).SetTenantName(customerOf);
            }

            return customers;
        }

        /// <summary>
        /// Same name building as ResolveCustomerDependencies, applied to projections.
        /// </summary>
        private async Task<ITenantProjection[]> ResolveCustomerProjectionDependencies(string tenantId, params ITenantProjection[] customers)
        {
            var tenants = await GetBranches(tenantId, true);

            for (var i = 0; i < customers.Length; i++)
            {
                var customerOf = string.Join(", ", (from n in tenants
                                                    where customers[i].CustomerOf.Contains(n.Id)
                                                    select n.CorporateContact.Name));
                ((DomainEntity)customers[i]).SetTenantName(customerOf);
            }

            return customers;
        }

        /// <summary>
        /// Fills branch and parent objects from the cached list and sets the add-on flags from
        /// license records. The tenants are changed in place and the same array is returned.
        /// </summary>
        private async Task<ITenant[]> ResolveDependencies(params ITenant[] tenants)
        {
            var allTenants = await GetAll();

            var tenantIds = tenants.Select(n => ((Tenant)n).Id).ToList();

            var licenses = new List<License>();

            foreach (var tenantId in tenantIds)
            {
                // Runs one repository query per tenant id, and only fetches licenses whose
                // permission starts with "add-on:".
                var tenantLicenses = await UnitOfWork.GetRepository<License>().Find(n => n.TenantId == tenantId && n.Permission.StartsWith("add-on:"), null, null, nameof(ResolveDependencies));

                licenses.AddRange(tenantLicenses);
            }

            foreach (var tenant in tenants)
            {
                if (tenant == null)
                {
                    continue;
                }

                if (tenant.Branches != null && tenant.Branches.Any())
                {
                    // Only branch ids that exist in the cached list turn into objects here.
                    tenant.SetBranchesValues(allTenants.Where(n => tenant.Branches.Contains(n.Id)).ToArray());
                }

                if (tenant.CustomerOf != null && tenant.CustomerOf.Any())
                {
                    tenant.SetCustomerOfValues(allTenants.Where(n => tenant.CustomerOf.Contains(n.Id)).ToArray());
                }

                // Each matching add-on license sets its flag to true: "add-on:cert-book" sets
                // CertBook, "add-on:cert-map" sets CertMap and "add-on:analytics" sets CertBoard.
                // No flag is set to false here.
                if (licenses.Any(n => n.TenantId == tenant.Id && n.Permission == "add-on:cert-book"))
                {
                    tenant.SetIsCertBookCustomer(true);
                }

                if (licenses.Any(n => n.TenantId == tenant.Id && n.Permission == "add-on:cert-map"))
                {
                    tenant.SetIsCertMapCustomer(true);
                }

                if (licenses.Any(n => n.TenantId == tenant.Id && n.Permission == "add-on:analytics"))
                {
                    tenant.SetIsCertBoardCustomer(true);
                }
            }

            return tenants;
        }
    }
}
