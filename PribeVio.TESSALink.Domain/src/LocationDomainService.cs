/*
 * Manages locations that form a tree per tenant through ParentLocationId, stored through the base
 * class Repository. Almost every public method first asks the tenant service whether tenantId
 * passes IsTenantOnMyBranchHierarchy and throws before touching any data if it does not. Tree
 * reads load all of a tenant's locations in one query and walk them in memory with GetChildren.
 * Most results pass through ResolveDependencies, which fills in each entity's tenant name and
 * parent location. Writes reject a name already used by a sibling, and removal is refused while
 * assets or child locations still point at the location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Sorting;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.Domain
{
    public class LocationDomainService : DomainService<Location>, ILocationDomainService
    {
        /// <summary>
        /// Used for the access check, for branch tenant ids and for loading tenants in
        /// ResolveDependencies.
        /// </summary>
        private readonly ITenantDomainService _tenantDomainService;

        public LocationDomainService(IApplicationContext applicationContext,
                                     ITenantDomainService tenantDomainService) : base(applicationContext)
        {
            // A missing dependency fails here, at construction, rather than on the first call that
            // needs it.
            _tenantDomainService = tenantDomainService ?? throw new TESSALinkException("tenantDomainService");
        }

        /// <summary>
        /// Changes only Order, then saves through Update, so the access check and sibling-name
        /// check run again and the result comes back with tenant name and parent filled in.
        /// </summary>
        public async Task<ILocation> ChangeOrder(string tenantId, string id, int newOrder)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            Location location = await Repository.FindById(tenantId, id);

            location.SetOrder(newOrder);

            return await Update(tenantId, id, location);
        }

        public async Task<ILocation> ChangeParentLocation(string tenantId, string id, string newParentLocationId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            Location location = await Repository.FindById(tenantId, id);

            // Cycle guard: GetChildren returns the location itself plus all of its descendants
            // from the tenant's full list. Example: with A over B over C, moving A under C gives
            // GetChildren(A) = [A, B, C], which contains C, so it throws. A null or empty new
            // parent skips the check and makes the location a root.
            if (!string.IsNullOrEmpty(newParentLocationId) &&
                GetChildren(id, await Repository.Find(n => n.TenantId == tenantId, n => n.Name.ToLower().Trim())).Any(x => x.Id == newParentLocationId))
            {
                throw new TESSALinkException("A location cannot be moved under itself or one of its own descendants.");
            }

            location.SetParentLocationId(newParentLocationId);

            // Update also applies the sibling-name rule under the new parent, so moving into a
            // parent that already has a child with the same name fails there.
            ILocation result = await Update(tenantId, id, location);

            return (await ResolveDependencies(tenantId, result)).First();
        }

        public async Task<ILocation> CreateNew(string tenantId, ILocation location)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            Location newLocation = Location.CreateNew(tenantId, location);

            // Names are compared lower-cased and trimmed, and only among locations with the same
            // ParentLocationId. So "Hall" may exist under two different parents, but " hall " next
            // to "Hall" is refused.
            if (await Repository.Exists(tenantId, x => x.Name.ToLower().Trim() == location.Name.ToLower().Trim() &&
                                                       x.ParentLocationId == location.ParentLocationId))
            {
                throw new TESSALinkException($"Location {location.Name} already exists.");
            }

            await Repository.Add(tenantId, newLocation);

            return (await ResolveDependencies(tenantId, newLocation)).First();
        }

        public async Task<ILocation> CreateRootLocation(string tenantId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // The root name comes from ApplicationOptions, and the duplicate check below spans the
            // whole tenant, not just siblings.
            string locationName = ApplicationOptions.RootLocationName;

            Location newLocation = Location.CreateNew(tenantId, locationName);

            if (await Repository.Exists(tenantId, x => x.Name.ToLower().Trim() == locationName.ToLower().Trim()))
            {
                throw new TESSALinkException($"Location {locationName} already exists.");
            }

            await Repository.Add(tenantId, newLocation);

            // Returned without ResolveDependencies, so tenant name and parent are not set on this
            // result.
            return newLocation;
        }

        public async Task<ILocation[]> GetAll(string tenantId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }


            // The result covers every tenant on this branch, not only tenantId. Tenant.Any lifts
            // the repository's own tenant scope, and the Contains predicate does the scoping
            // instead.
            string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            return await ResolveDependencies(tenantId, await Repository.Find(Tenant.Any, x => hierarchyBranchIds.Contains(x.TenantId), GetSortCriteria()));
        }

        public async Task<ILocation[]> GetAllChildren(string tenantId, string locationId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // Returns the location itself first, then its descendants depth first. An unknown id
            // gives an empty array. Results are not passed through ResolveDependencies.
            return GetChildren(locationId, await Repository.Find(n => n.TenantId == tenantId, n => n.Name.ToLower().Trim()));
        }

        public async Task<ILocation[]> GetAllChildrenByMultipleIds(string tenantId, string[] locationids)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var allLocations = new List<ILocation>();

            foreach (string locationId in locationids)
            {
                // The tenant's full list is reloaded for every id, and nothing removes repeats. If
                // ids are [A, B] and B lies under A, B and its subtree appear twice.
                allLocations.AddRange(GetChildren(locationId, await Repository.Find(n => n.TenantId == tenantId, n => n.Name.ToLower().Trim())).ToList());
            }

            return allLocations.ToArray();
        }

        /// <summary>
        /// There is no access check here. Scoping comes only from the ids of the customers passed
        /// in.
        /// </summary>
        public async Task<ILocation[]> GetAllCustomersLocations(ITenant[] customers)
        {
            SortingCriteria<Location> sortingCriteria = SortingCriteria<Location>.CreateNew();

            string[] customerIds = customers.Select(n => n.Id).ToArray();

            return await ResolveDependencies(null, await Repository.Find(n => customerIds.Contains(n.TenantId), GetSortCriteria()));
        }

        public async Task<ILocation[]> GetAllRootLocations()
        {
            // Every tenant's roots are returned with no access check. A null tenantId is passed to
            // ResolveDependencies.
            return await ResolveDependencies(null, await Repository.Find(x => string.IsNullOrEmpty(x.ParentLocationId), GetSortCriteria()));
        }

        public async Task<ILocation> GetById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // The lookup is by id across all tenants, so a location belonging to another tenant on
            // the branch can be found.
            Location location = await Repository.FindById(Tenant.Any, id);

            // The branch check applies only when tenantId, the location and its TenantId are all
            // non-null, so a location without a tenant passes. A missing location returns null
            // instead of throwing.
            if (tenantId != null && location != null && location.TenantId != null)
            {
                string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

                if (!hierarchyBranchIds.Any(y => y == location.TenantId))
                {
                    throw new TESSALinkException("You do not have access to this tenant's data.");
                }
            }

            return location == null ? null : (await ResolveDependencies(tenantId, location)).First();
        }

        public async Task<ILocation[]> GetByIds(string tenantId, string[] ids, bool resolveDependences = true)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            Location[] locations = await Repository.FindByIds<Location>(Tenant.Any, ids);

            if (tenantId != null)
            {
                string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

                // Locations of tenants outside the branch are dropped without an error, so the
                // result can be shorter than ids. Locations with no TenantId are kept.
                locations = locations.Where(x => x.TenantId == null ||
                                                 hierarchyBranchIds.Any(y => y == x.TenantId)).ToArray();
            }

            // When resolveDependences is false, the raw entities are returned without tenant name
            // or parent.
            return resolveDependences ? await ResolveDependencies(tenantId, locations) : locations;
        }

        public async Task<ILocation[]> GetByName(string tenantId, string name)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // Unlike the other name comparisons here, this is an exact, case-sensitive match. An
            // empty result throws not-found instead of returning an empty array.
            ILocation[] locations = await Repository.Find(tenantId, x => x.Name == name, GetSortCriteria());

            if (locations == null || locations.Length == 0)
            {
                throw new TESSALinkNotFoundException($"Location {name} was not found.");
            }

            return await ResolveDependencies(tenantId, locations);
        }

        public async Task<ILocation[]> GetChildLocationsById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var sortCriteria = SortingCriteria<Location>.CreateNew();

            // Only direct children are returned, one level down. They are ordered by Order
            // ascending, then by normalized name descending, then by TenantId descending, which
            // differs from GetSortCriteria.
            sortCriteria.AddSortingCriteriaItem(SortingType.OrderByAscending, n => n.Order)
                        .AddSortingCriteriaItem(SortingType.ThenByDescending, n => n.Name.ToLower().Trim())
                        .AddSortingCriteriaItem(SortingType.ThenByDescending, n => n.TenantId);

            Location[] locations = await Repository.Find(tenantId, x => x.ParentLocationId == id, sortCriteria);

            return await ResolveDependencies(tenantId, locations);
        }

        public async Task<ILocation[]> GetCustomerAndBranchLocations(string tenantId)
        {
            // Neither this method nor the next checks access or resolves dependencies. Each
            // returns the locations of the tenants the tenant service lists, sorted by normalized
            // name.
            ITenant[] tenants = await _tenantDomainService.GetCustomersAndBranches(tenantId);

            string[] tenantIds = tenants.Select(x => x.Id).ToArray();

            return await Repository.Find(n => tenantIds.Contains(n.TenantId), n => n.Name.ToLower().Trim());
        }

        public async Task<ILocation[]> GetCustomerBranchAndEcoCircleParticipantLocations(string tenantId)
        {
            ITenant[] tenants = await _tenantDomainService.GetCustomersBranchesAndEcoCircleParticipants(tenantId);

            string[] tenantIds = tenants.Select(x => x.Id).ToArray();

            return await Repository.Find(n => tenantIds.Contains(n.TenantId), n => n.Name.ToLower().Trim());
        }

        public async Task<ILocation> GetParentLocationById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            Location currentLocation = await Repository.FindById(tenantId, id);

            // A root location, one with a null or empty ParentLocationId, has no parent, and
            // asking for one throws not-found.
            if (string.IsNullOrEmpty(currentLocation.ParentLocationId))
            {
                throw new TESSALinkNotFoundException($"Location {currentLocation.Name} does not have a parent location.");
            }

            Location parentLocation = await Repository.FindById(tenantId, currentLocation.ParentLocationId);

            return (await ResolveDependencies(tenantId, parentLocation)).First();
        }

        public async Task<ILocation> GetRootLocation(string tenantId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // A root is any location with a null or empty parent. Zero roots throw not-found and
            // more than one throws an error, so exactly one root per tenant is required here. The
            // root is returned unresolved.
            Location[] locations = await Repository.Find(tenantId, x => x.ParentLocationId == null ||
                                                               x.ParentLocationId == string.Empty);

            if (locations.Length == 0)
            {
                throw new TESSALinkNotFoundException($"Tenant {tenantId} does not have a root location.");
            }

            if (locations.Length > 1)
            {
                throw new TESSALinkException($"Tenant {tenantId} has more than one root location.");
            }

            return locations.First();
        }

        public async Task RemoveById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }


            //check for dependent records (assets and child locations)
            var exists = await UnitOfWork.GetRepository<Asset>()
                                         .Exists(n => n.OwnerId == tenantId && !n.IsDeleted && n.LocationId == id);

            // The child-location query runs only when no blocking asset was found. The asset test
            // counts only assets owned by tenantId, not marked deleted, that point at this
            // location.
            if (!exists)
            {
                exists = await Repository.Exists(tenantId, n => n.ParentLocationId == id);
            }

            if (exists)
            {
                throw new TESSALinkException("This Location cannot be deleted because it is associated with one or more dependent records.");
            }

            await Repository.Remove(tenantId, id);
        }

        public async Task<ILocation[]> Search(string tenantId, ISearchCriteria<Location> searchCriteria, bool recursive = false)
        {
            // The recursive flag goes to both the access check and GetBranches, so it widens the
            // permitted tenants and the queried tenants together.
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            string[] tenantIds = (await _tenantDomainService.GetBranches(tenantId, recursive)).Select(x => x.Id).ToArray();

            // The "tenantId" In criterion is added to the builder before the caller's criteria.
            // The query then runs across all tenants, with paging taken from searchCriteria.
            SearchCriteriaItem<Location> multipleTenantCriteria = SearchCriteriaItem<Location>.CreateNew("tenantId", SearchCriteriaOperation.In, tenantIds);

            var expression = new SearchCriteriaExpressionBuilder<Location>().AddSearchCriteriaItem(multipleTenantCriteria)
                                                                            .AddSearchCriteria(searchCriteria)
                                                                            .Build();

            return await ResolveDependencies(tenantId, await Repository.Find(Tenant.Any, expression,
                                                                          GetSortCriteria(),
                                                                          searchCriteria.PageSize,
                                                                          searchCriteria.PageNumber));
        }

        public async Task<ILocation[]> SearchByCustomers(string tenantId, ISearchCriteria<Location> searchCriteria)
        {
            // There is no access check here. The tenant's own id is added to its customers' ids,
            // so its own locations are searched as well.
            string[] tenantIds = (await _tenantDomainService.GetCustomers(tenantId)).Select(x => x.Id).Union(new[] { tenantId }).Distinct().ToArray();

            SearchCriteriaItem<Location> multipleTenantCriteria = SearchCriteriaItem<Location>.CreateNew("tenantId", SearchCriteriaOperation.In, tenantIds);

            var expression = new SearchCriteriaExpressionBuilder<Location>().AddSearchCriteriaItem(multipleTenantCriteria)
                                                                            .AddSearchCriteria(searchCriteria)
                                                                            .Build();

            return await ResolveDependencies(tenantId, await Repository.Find(Tenant.Any, expression,
                                                              GetSortCriteria(),
                                                              searchCriteria.PageSize,
                                                              searchCriteria.PageNumber));
        }

        public async Task<ILocation> Update(string tenantId, string id, ILocation location)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // The same sibling rule as CreateNew applies, using the incoming name and
            // ParentLocationId. The record's id is passed along with the name test.
            if (await Repository.CheckForDuplicates(tenantId, id,
                                                    x => x.Name.ToLower().Trim() == location.Name.ToLower().Trim() &&
                                                         x.ParentLocationId == location.ParentLocationId))
            {
                throw new TESSALinkException($"Location {location.Name} already exists.");
            }

            Location existingLocation = await Repository.FindById(tenantId, id);

            // Location.Update returns the merged entity, and that returned instance is what gets
            // saved and resolved.
            existingLocation = existingLocation.Update(tenantId, location);

            await Repository.Update(tenantId, id, existingLocation);

            return (await ResolveDependencies(tenantId, existingLocation)).First();
        }

        #region private


        /// <summary>
        /// Recursion runs purely in memory over a preloaded array and assumes the tree has no
        /// cycles. Example: with A as root, B and D under A, and C under B, GetChildren(A) returns
        /// [A, B, C, D]. Children follow array order, each followed by its own subtree.
        /// SingleOrDefault throws if two entries share the same id.
        /// </summary>
        private ILocation[] GetChildren(string locationId, ILocation[] locations)
        {
            var children = new List<ILocation>();

            ILocation parentLocation = locations.SingleOrDefault(x => x.Id == locationId);

            if (parentLocation == null)
            {
                return children.ToArray();
            }

            children.Add(parentLocation);

            List<ILocation> locChildren = locations.Where(x => x.ParentLocationId == locationId).ToList();

            if ((locChildren != null) && locChildren.Any())
            {
                foreach (ILocation loc in locChildren)
                {
                    ILocation[] childs = GetChildren(loc.Id, locations);

                    children.AddRange(childs);
                }
            }

            return children.ToArray();
        }

        private ISortingCriteria<Location> GetSortCriteria()
        {
            // This is the default order: normalized name ascending, with TenantId descending to
            // order same-named locations from different tenants.
            SortingCriteria<Location> sortCriteria = SortingCriteria<Location>.CreateNew();
            sortCriteria.AddSortingCriteriaItem(SortingType.OrderByAscending, n => n.Name.ToLower().Trim());
            sortCriteria.AddSortingCriteriaItem(SortingType.ThenByDescending, n => n.TenantId);

            return sortCriteria;
        }

        private async Task<ILocation[]> ResolveDependencies(string tenantId, params ILocation[] locations)
        {
            // Each distinct non-empty parent id is fetched once, within tenantId's scope.
            Location[] allLocations = await Repository.FindByIds<Location>(tenantId, locations.Where(n => !string.IsNullOrEmpty(n.ParentLocationId))
                                                                                              .Select(n => n.ParentLocationId)
                                                                                              .Distinct()
                                                                                              .ToArray());

            ITenant[] tenants = await _tenantDomainService.GetByIds(locations.Select(n => n.TenantId).Distinct().ToArray());

            // This is an inner join, so a location whose tenant is not returned by GetByIds is
            // dropped. Callers that take First() rely on the tenant existing. The tenant name is
            // copied from CorporateContact.Name, and input order is kept.
            locations = locations.Join(tenants,
                                       location => location.TenantId,
                                       tenant => tenant.Id,
                                       (location, tenant) =>
                                            (Location)((DomainEntity)location).SetTenantName(tenant.CorporateContact.Name))
                                 .ToArray();

            // GroupJoin keeps every location. The parent is set to the single match, or to null
            // when the parent is absent or was not loaded.
            locations = locations.GroupJoin(allLocations,
                      location => location.ParentLocationId,
                      parent => parent.Id,
                      (location, parents) =>
                        ((Location)location).SetParentLocation(parents.SingleOrDefault()))
                .ToArray();

            return locations;
        }
        #endregion
    }
}
