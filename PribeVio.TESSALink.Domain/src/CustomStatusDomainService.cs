using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.CustomStatuses;
using PribeVio.TESSALink.Model.Tenants;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// Represents a domain service for managing custom statuses.
    /// </summary>
    public class CustomStatusDomainService : DomainService<CustomStatus>, ICustomStatusDomainService
    {
        private readonly ICurrentUser _currentUser;
        private readonly ITenantDomainService _tenantDomainService;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomStatusDomainService"/> class.
        /// </summary>
        /// <param name="applicationContext">The application context.</param>
        /// <param name="currentUser">The current user.</param>
        /// <param name="tenantDomainService">The tenant domain service.</param>
        public CustomStatusDomainService(IApplicationContext applicationContext, ICurrentUser currentUser, ITenantDomainService tenantDomainService) : base(applicationContext)
        {
            _currentUser = currentUser;
            // Only the tenant service is null-checked; a null current user passes here and fails
            // later when TenantId is read.
            _tenantDomainService = tenantDomainService ?? throw new TESSALinkException(nameof(tenantDomainService));
        }

        /// <summary>
        /// Clears the cache.
        /// </summary>
        public void ClearCache()
        {
            ClearItemFromCache();
        }

        /// <summary>
        /// Creates a new custom status.
        /// </summary>
        /// <param name="status">The custom status to create.</param>
        /// <returns>The created custom status.</returns>
        /// <exception cref="TESSALinkException">Thrown when the custom status name is invalid.</exception>
        public async Task<ICustomStatus> CreateNew(ICustomStatus status)
        {
            // Names equal to a built-in AssetStatusType member are rejected so custom statuses
            // never shadow system ones in GetAllWithSystemStatuses. The comparison is
            // case-sensitive, so a different casing is allowed.
            if (Enum.GetNames(typeof(AssetStatusType)).Any(n => n.Trim() == status.Name.Trim()))
            {
                throw new TESSALinkException("Invalid Custom Status Name");
            }
            var newStatus = CustomStatus.CreateNew(status);

            // Matching is across all tenants: if another tenant already created the same name and
            // BasedOn, that record is reused and opted in for this tenant instead of creating a
            // duplicate.
            var exists = await Repository.Find(x => (x.Name.Trim() == status.Name.Trim() && x.BasedOn.ToString() == status.BasedOn.ToString()));
            if (exists.Length != 0)
            {
                // Reusing an existing status still opts it in, but the cache is not cleared on
                // this path since no status record changed.
                await _tenantDomainService.OptInStatus(_currentUser.TenantId, exists.First().Id);
                return exists.First();
            }

            newStatus = await Repository.Add(newStatus);
            await _tenantDomainService.OptInStatus(_currentUser.TenantId, newStatus.Id);
            // The cache holds the full status list from GetAll, so it must be cleared after adding
            // or the new status stays invisible until expiry.
            ClearItemFromCache();
            return newStatus;
        }

        /// <summary>
        /// Gets all custom statuses.
        /// </summary>
        /// <param name="onlyOptIn">Specifies whether to include only opted-in custom statuses.</param>
        /// <returns>The custom statuses.</returns>
        public async Task<ICustomStatus[]> GetAll(bool onlyOptIn = true)
        {
            // The cached list holds every tenant's statuses, ordered by lower-cased name; opt-in
            // filtering happens per call afterwards so the cache is shared.
            var allStatuss = await GetResultFromCache(ApplicationOptions.MemoryCacheOptions.CachingTimeinMinutesLarge, async () =>
            {
                return await Repository.GetAll(x => x.Name.ToLower());
            });

            if (onlyOptIn)
            {
                var tenant = await _tenantDomainService.GetById(_currentUser.TenantId);
                if (tenant != null)
                {
                    // A tenant sees its own opted-in statuses plus those of every managing tenant
                    // it is a customer of.
                    var ids = tenant.CustomStatuses != null ? tenant.CustomStatuses.ToList() : new List<string>();
                    if (tenant.CustomerOf != null && tenant.CustomerOf.Length > 0)
                    {
                        var managingTenants = await _tenantDomainService.GetByIds(tenant.CustomerOf);
                        foreach (var mtenant in managingTenants)
                        {
                            if (mtenant != null && mtenant.CustomStatuses != null && mtenant.CustomStatuses.Length > 0)
                            {
                                ids.AddRange(mtenant.CustomStatuses);
                            }
                        }
                    }
                    // An unknown tenant yields an empty array rather than the unfiltered list.
                    return allStatuss.Where(n => ids.Distinct().Contains(n.Id)).ToArray();
                }
                return Array.Empty<ICustomStatus>();
            }
            return allStatuss;
        }

        /// <summary>
        /// Gets all custom statuses including system statuses.
        /// </summary>
        /// <param name="onlyOptIn">Specifies whether to include only opted-in custom statuses.</param>
        /// <returns>The custom statuses.</returns>
        public async Task<ICustomStatus[]> GetAllWithSystemStatuses(bool onlyOptIn = true)
        {
            var allStatuss = await GetAll(onlyOptIn);
            // Built-in statuses are wrapped as CustomStatus so both kinds can be merged and sorted
            // by name. Union uses CustomStatus equality, so whether a wrapper and a stored status
            // collapse depends on that type.
            var allStatusesIncludingSystem = ((AssetStatusType[])Enum.GetValues(typeof(AssetStatusType))).Select(n => CustomStatus.CreateNew(n.ToString(), n.GetEnumMemberAttrValue(), n)).ToList().Union(allStatuss.Cast<CustomStatus>()).OrderBy(n => n.Name).ToArray();

            return allStatusesIncludingSystem;
        }

        /// <summary>
        /// Gets a custom status by ID.
        /// </summary>
        /// <param name="id">The ID of the custom status.</param>
        /// <returns>The custom status.</returns>
        public async Task<ICustomStatus> GetById(string id)
        {
            // Reads the unfiltered list, so it can return a status the current tenant has not
            // opted into.
            return (await GetAll(false)).FirstOrDefault(n => n.Id == id);
        }

        /// <summary>
        /// Gets custom statuses by their IDs.
        /// </summary>
        /// <param name="ids">The IDs of the custom statuses.</param>
        /// <returns>The custom statuses.</returns>
        public async Task<ICustomStatus[]> GetByIds(string[] ids)
        {
            return (await GetAll(false)).Where(n => ids.Contains(n.Id)).ToArray();
        }

        /// <summary>
        /// Gets custom statuses by name.
        /// </summary>
        /// <param name="name">The name of the custom statuses.</param>
        /// <returns>The custom statuses.</returns>
        public async Task<ICustomStatus[]> GetByName(string name)
        {
            // Case-insensitive and trimmed, unlike the case-sensitive checks in CreateNew and
            // Update, so it may return several statuses with differing BasedOn.
            return (await GetAll(false)).Where(n => n.Name.ToLower().Trim() == name.ToLower().Trim()).ToArray();
        }

        /// <summary>
        /// Removes a custom status by ID.
        /// </summary>
        /// <param name="id">The ID of the custom status to remove.</param>
        /// <exception cref="TESSALinkException">Thrown when the custom status is associated with dependent records.</exception>
        public async Task RemoveById(string id)
        {
            // Only assets not soft-deleted block removal; deleted assets may still reference the
            // id afterwards.
            if (await UnitOfWork.GetRepository<Asset>().Exists(n => n.IsDeleted == false && n.CustomStatusId == id))
            {
                throw new TESSALinkException("This Custom Status cannot be deleted because it is associated with one or more dependent records.");
            }

            await Repository.Remove(null, id);
            ClearItemFromCache();
        }

        public async Task<ICustomStatus[]> Search(ISearchCriteria<CustomStatus> searchCriteria, bool onlyOptIn = true)
        {
            var predicateExpression = new SearchCriteriaExpressionBuilder<CustomStatus>().AddSearchCriteria(searchCriteria).Build();
            var customStatuses = (await GetAll(onlyOptIn)).Cast<CustomStatus>().ToArray();

            if (searchCriteria.PageNumber.HasValue && searchCriteria.PageSize.HasValue)
            {
                // PageNumber is 1-based: page 2 of size 10 skips 10 and takes the next 10. Paging
                // applies after filtering.
                return customStatuses.Where(predicateExpression.Compile()).Skip((searchCriteria.PageNumber.Value - 1) * searchCriteria.PageSize.Value).Take(searchCriteria.PageSize.Value).ToArray();
            }
            else
            {
                return customStatuses.Where(predicateExpression.Compile()).ToArray();
            }
        }

        /// <summary>
        /// Updates a custom status.
        /// </summary>
        /// <param name="id">The ID of the custom status to update.</param>
        /// <param name="status">The updated custom status.</param>
        /// <returns>The updated custom status.</returns>
        /// <exception cref="TESSALinkException">Thrown when the custom status name is invalid or already exists.</exception>
        public async Task<ICustomStatus> Update(string id, ICustomStatus status)
        {
            if (Enum.GetNames(typeof(AssetStatusType)).Any(n => n.Trim() == status.Name.Trim()))
            {
                throw new TESSALinkException("Invalid Custom Status Name");
            }
            // The duplicate check excludes the record being updated by id, so saving a status
            // without renaming it does not fail.
            if (await Repository.CheckForDuplicates(null, id, (x => (x.Name.Trim() == status.Name.Trim() && x.BasedOn.ToString() == status.BasedOn.ToString()))))
            {
                throw new TESSALinkException("Custom Status " + status.Name + " already exists");
            }
            var existingStatus = await Repository.FindById(null, id);
            // Throws if no status has this id, as the result of FindById is used without a null
            // check.
            existingStatus = existingStatus.Update(status);
            await Repository.Update(null, id, existingStatus);
            ClearItemFromCache();
            return existingStatus;
        }
    }
}
