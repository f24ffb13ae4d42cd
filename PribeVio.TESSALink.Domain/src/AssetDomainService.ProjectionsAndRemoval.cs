/*
 * Reads, searches and edits assets for the partial AssetDomainService: component and relationship
 * lookups, a paged check for protected assets, schedule merging, projection searches, barcode and
 * chip removal, scrapping and bulk deletion. Several entry points first require the given tenant
 * to be on the current user's branch hierarchy and throw TESSALinkException otherwise; the edits
 * also check every loaded asset's own tenant before changing anything. Projection searches build
 * one or more queries, run them as a single paged Union across all tenants, can fill in related
 * records through ResolveDependencies with parent loading off, and sort the page newest first by
 * CreationDate.
 */
using Ignite = PribeVio.Ignite;
using Model = PribeVio.TESSALink.Model;

using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Tenants;
using System.Threading.Tasks;
using System.Linq;
using PribeVio.TESSALink.Model.Assets;
using System;
using PribeVio.TESSALink.Model.AssetTemplates;
using System.Linq.Expressions;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.EcoCircles;
using System.Collections.Generic;

namespace PribeVio.TESSALink.Domain
{
    public partial class AssetDomainService : Ignite::DomainService<Asset, AssetProjection>, IAssetDomainService
    {
        #region "CRUD"

        /// <summary>
        /// Returns the assets whose ParentContainerId equals id, after the branch check and an
        /// access check on the found assets. Related records are resolved without parents, and
        /// because ResolveDependencies uses inner joins for tenant, creator, owner and location,
        /// the result can be shorter than what the repository found.
        /// </summary>
        public async Task<IAsset[]> GetComponentsById(string tenantId, string id)
        {
            var isOnBranchTenant = await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false);
            if (isOnBranchTenant == false)
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var result = await Repository.Find(x => x.ParentContainerId == id, GetSortCriteria(), callerMethodName: "GetComponentsById");
            await EnsureAssetsAccessible(tenantId, result, "GetComponentsById");
            return await ResolveDependencies(false, result.ToArray());
        }

        /// <summary>
        /// Walks up the hierarchy from id. The asset itself is never part of the result. For a
        /// chain A under B under C, calling with A and the defaults gives A's children, then B,
        /// then C. With includeParentChildren true it gives B, C and then C's children, because
        /// children are added only at the top, where ParentId is empty.
        /// </summary>
        public async Task<Asset[]> GetRelationship(string tenantId, string id, bool includeParentChildren = false, bool includeImediateChildren = true)
        {
            var isOnBranchTenant = await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false);
            if (isOnBranchTenant == false)
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            List<Asset> result = new List<Asset>();
            // Loaded for any tenant, so visibility is enforced by the access check that follows
            // rather than by the query.
            var asset = await Repository.FindById(Tenant.Any, id, callerMethodName: "GetRelationship");
            await EnsureAssetsAccessible(tenantId, new[] { asset }, "GetRelationship");
            if(asset != null)
            {
                if(includeParentChildren == false && includeImediateChildren == true)
                {
                    // Children are looked up under the asset's own tenant, not under the tenantId
                    // argument.
                    var children = await GetChildrenById(asset.TenantId, asset.Id, true);
                    result.AddRange(children.Cast<Asset>());
                }
                if (!string.IsNullOrEmpty(asset.ParentId))
                {
                    //add parent to result
                    var parent = await Repository.FindById(Tenant.Any, asset.ParentId, callerMethodName: "GetRelationship");
                    if (parent != null)
                    {
                        result.Add(parent);

                        //look all grandfathers
                        var grandfathers = await GetRelationship(tenantId, asset.ParentId, includeParentChildren, false);
                        result.AddRange(grandfathers);
                    }
                }
                else if(includeParentChildren == true)
                {
                    //Without a parent, the asset itself is the top of the hierarchy, so add its children
                    var children = await GetChildrenById(asset.TenantId, asset.Id, true);
                    result.AddRange(children.Cast<Asset>());
                }
            }
            
            return result.ToArray();
        }

        /// <summary>
        /// Reports whether any of the ids is an asset that a circle shows to the current user
        /// without public access. Ids are deduplicated and checked in pages of 500, and checking
        /// stops at the first page that has a protected asset. An empty array returns false.
        /// </summary>
        public async Task<bool> HasProtectedAssetsByIds(string tenantId, string[] assetIds)
        {
            assetIds = assetIds.Distinct().ToArray();

            int current = 0;
            int pageSize = 500;
            int totalCount = assetIds.Length;
            bool hasAnyAssetProtected = false;

            // With 1200 ids the pages start at 0, 500 and 1000, and if the second page finds a
            // protected asset the third is never loaded.
            while (current < totalCount && hasAnyAssetProtected is not true)
            {
                var result = await CheckProtectedAssetsByIds(tenantId, assetIds.Skip(current).Take(pageSize).ToArray()).ConfigureAwait(true);
                // ResolveEcoCircleDependencies sets the circle flags only when some asset in the
                // page has an EcoCircleId. Otherwise the flags stay as CheckProtectedAssetsByIds
                // returned them.
                hasAnyAssetProtected = (await ResolveEcoCircleDependencies(result).ConfigureAwait(true)).Cast<IAsset>().Any(n => n.IsShownByEcoCircle is true && n.HasPublicAccess is false);
                current += pageSize;
            }

            return hasAnyAssetProtected;
        }

        /// <summary>
        /// Starts from the stored asset's schedules when it exists in the tenant, else from an
        /// empty array. Template schedules are merged in only when both assetTemplateId and
        /// customerId are given.
        /// </summary>
        public async Task<AssetSchedule[]> MergeSchedules(string tenantId, string assetTemplateId, string customerId, string assetId)
        {
            var assetSchedules = new AssetSchedule[0];
            var assetExists = await Repository.Exists(tenantId, assetId).ConfigureAwait(true);
            if (assetExists)
            {
                var asset = await Repository.FindById(tenantId, assetId, callerMethodName: "MergeSchedules").ConfigureAwait(true);
                assetSchedules = asset.Schedules;
            }

            if (string.IsNullOrEmpty(assetTemplateId) || string.IsNullOrEmpty(customerId))
            {
                return assetSchedules;
            }

            //Get project schedules with the same CustomerId and the same Asset template
            var assetTemplateRepo = UnitOfWork.GetRepository<AssetTemplate>();
            var assetTemplate = await assetTemplateRepo.FindById(Tenant.Any, assetTemplateId, callerMethodName: "MergeSchedules").ConfigureAwait(true);
            // A template schedule applies when its CustomerIds is null or empty, meaning every
            // customer, or when it lists customerId.
            AssetTemplateSchedule[] projectSchedules = assetTemplate.Schedules.Where(n => n.CustomerIds == null || ((n.CustomerIds != null && n.CustomerIds.Any(x => x == customerId)) || n.CustomerIds.Length == 0)).ToArray();

            var result = Asset.MergeSchedules(assetSchedules, projectSchedules);

            return result.ToArray();
        }

        /// <summary>
        /// Runs the projection for the tenant, optionally fills in related records without parents,
        /// and returns the rows newest first whatever order the repository used.
        /// </summary>
        public async Task<IAssetProjection[]> Project(string tenantId, Expression<Func<AssetProjection, bool>> expression, bool resolveDependecies = true)
        {
            IAssetProjection[] result = await base.Repository.Project(tenantId, expression, callerMethodName: "Project").ConfigureAwait(false);
            if (resolveDependecies)
            {
                result = await ResolveDependencies(resolveChildAssets: false, result).ConfigureAwait(false);
            }

            return result.OrderByDescending(n => n.CreationDate).ToArray();
        }

        #endregion

        #region "Queries"

        /// <summary>
        /// Uses the form-filter query builder only when formSearchCriteria has items. The Union
        /// runs with Tenant.Any and takes paging from searchCriteria, so the closing sort by
        /// CreationDate orders only the returned page.
        /// </summary>
        public async Task<IAssetProjection[]> Project(string tenantId, ISearchCriteria<AssetProjection> searchCriteria, ISearchCriteria<FormProjection> formSearchCriteria, bool resolveDependecies = true, bool recursive = false, bool orderBy = true)
        {
            DomainEntityQuery<AssetProjection>[] queries = new DomainEntityQuery<AssetProjection>[] { };
            if (formSearchCriteria != null && formSearchCriteria.Items.Any())
            {
                queries = await InternalBuildProjectQueriesWithFormFilters(tenantId, searchCriteria, formSearchCriteria, recursive, orderBy).ConfigureAwait(false);
            }
            else
            {
                queries = await InternalBuildProjectQueries(tenantId, searchCriteria, recursive, orderBy).ConfigureAwait(false);
            }

            IAssetProjection[] results = await base.Repository.Union(Tenant.Any, orderBy ? GetProjectionSortCriteria() : null, searchCriteria.PageSize, searchCriteria.PageNumber, queries).ConfigureAwait(false);
            
            if (resolveDependecies)
            {
                results = await ResolveDependencies(resolveChildAssets: false, results).ConfigureAwait(false);
            }

            return results.OrderByDescending(n => n.CreationDate).ToArray();
        }

        /// <summary>
        /// Chooses a query path from the criteria property names. A name starting with
        /// assetCheckInOut selects the check-in/out builders, which are the only ones given the
        /// branch tenant ids and circle ids. Otherwise any item starting with form. moves to
        /// separate form criteria, and the rest run through the plain builders and a paged Union.
        /// </summary>
        public async Task<IAssetProjection[]> Project(string tenantId, ISearchCriteria<AssetProjection> searchCriteria, bool resolveDependecies = true, bool recursive = false, bool orderBy = true)
        {
            var results = Array.Empty<IAssetProjection>();
            var branchTenants = await _tenantDomainService.GetBranches(tenantId, true).ConfigureAwait(false);
            var tenantIds = branchTenants.Select(x => x.Id).Distinct().ToArray();
            // Circles count when a branch tenant owns them or is listed in their
            // TenantAssociations. Only the ids are kept.
            var ecoCircleIds = (await UnitOfWork.GetRepository<EcoCircle>().Find(x => (tenantIds.Contains(x.TenantId)) || ((x.TenantAssociations.Any(y => tenantIds.Contains(y.TenantId)))), callerMethodName: "Project").ConfigureAwait(false)).Select(x => x.Id).ToArray();

            if (searchCriteria.Items.Any(n => n.PropertyName.StartsWith("assetCheckInOut")) && !searchCriteria.Items.Any(n => n.PropertyName.StartsWith("form.")))
            {
                results = await InternalBuildProjectQueriesWithCheckInOutFilters(searchCriteria, tenantIds, ecoCircleIds).ConfigureAwait(false);
            }
            else if (searchCriteria.Items.Any(n => n.PropertyName.StartsWith("assetCheckInOut")) && searchCriteria.Items.Any(n => n.PropertyName.StartsWith("form.")))
            {
                results = await InternalBuildProjectQueriesWithCheckInOutAndFormFilters(searchCriteria, tenantIds, ecoCircleIds).ConfigureAwait(false);
            }
            else
            {
                DomainEntityQuery<AssetProjection>[] queries = new DomainEntityQuery<AssetProjection>[] { };

                if (searchCriteria.Items.Any(n => n.PropertyName.StartsWith("form.")))
                {
                    var formSearchCriteria = new SearchCriteria<FormProjection>();
                    var assetSearchCriteria = new SearchCriteria<AssetProjection>();
                    foreach (var item in searchCriteria.Items)
                    {
                        if (item.PropertyName.StartsWith("form."))
                        {
                            // The prefix is removed before the item moves over, so form.status
                            // becomes status in the form criteria.
                            formSearchCriteria.AddItem(item.PropertyName.Replace("form.", ""), item.Operation, item.Value1, item.Value2, item.Condition);
                        }
                        else
                        {
                            assetSearchCriteria.AddItem(item);
                        }
                    }

                    // Paging is copied because the new criteria replaces searchCriteria, and the
                    // Union below reads PageSize and PageNumber from it.
                    assetSearchCriteria.PageNumber = searchCriteria.PageNumber;
                    assetSearchCriteria.PageSize = searchCriteria.PageSize;
                    searchCriteria = assetSearchCriteria;

                    queries = await InternalBuildProjectQueriesWithFormFilters(tenantId, searchCriteria, formSearchCriteria, recursive, orderBy).ConfigureAwait(false);
                }
                else
                {
                    queries = await InternalBuildProjectQueries(tenantId, searchCriteria, recursive, orderBy).ConfigureAwait(false);
                }

                results = await base.Repository.Union(Tenant.Any, orderBy ? GetProjectionSortCriteria() : null, searchCriteria.PageSize, searchCriteria.PageNumber, queries).ConfigureAwait(false);
            }

            if (resolveDependecies)
            {
                results = await ResolveDependencies(resolveChildAssets: false, results).ConfigureAwait(false);
            }

            return results.OrderByDescending(n => n.CreationDate).ToArray();
        }

        #endregion

        /// <summary>
        /// Runs each criteria through Project without dependencies and merges the results. An asset
        /// already collected from an earlier criteria is skipped, so criteria giving ids a, b and
        /// then b, c yield a, b, c. Related records are resolved once for the merged set.
        /// </summary>
        public async Task<IAssetProjection[]> ProjectMultipleCriterias(string tenantId, ISearchCriteria<AssetProjection>[] searchCriterias)
        {
            List<IAssetProjection> assets = new List<IAssetProjection>();

            foreach (var searchCriteria in searchCriterias)
            {
                var results = await Project(tenantId, searchCriteria, false, false, true).ConfigureAwait(false);

                // The id set is rebuilt each pass, so later criteria are compared with every asset
                // collected so far.
                var assetIds = assets.Select(x => ((AssetProjection)x).Id);
                assets.AddRange(results.Where(x => !assetIds.Contains(((AssetProjection)x).Id)).ToList());
            }

            return await ResolveDependencies(resolveChildAssets: false, assets.ToArray()).ConfigureAwait(false);
        }

        /// <summary>
        /// Clears the barcode on each found asset and saves it under the asset's own tenant. Ids
        /// that match no asset are skipped. Every tenant is checked before the first update, so one
        /// foreign asset stops the call with nothing changed.
        /// </summary>
        public async Task RemoveBarcode(string tenantId, string[] ids)
        {
            var isOnBranchTenant = await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false);
            if (isOnBranchTenant == false)
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var result = await Repository.FindByIds<Asset>(Tenant.Any, ids, callerMethodName: "RemoveBarcode");
            await EnsureAssetTenantsOnMyBranchHierarchy(result);
            foreach(var asset in result)
            {
                asset.SetBarcode(null);
                await Repository.Update(asset.TenantId, asset.Id, asset, callerMethodName: "RemoveBarcode");
            }
        }

        /// <summary>
        /// Starts every deletion at once and waits for all of them. A failure is wrapped in one
        /// TESSALinkException, and deletions that already succeeded are not undone.
        /// </summary>
        public async Task RemoveByIds(string tenantId, string[] ids)
        {
            List<Task> deleteTasks = new List<Task>();
            foreach (var id in ids)
            {
                deleteTasks.Add(RemoveById(tenantId, id));
            }

            try
            {
                await Task.WhenAll(deleteTasks).ConfigureAwait(false);
            }
            catch(Exception e)
            {
                throw new TESSALinkException($"One or more Assets could not be deleted.", e);
            }
        }

        /// <summary>
        /// Same flow as RemoveBarcode, but removes the chip ids. Updates run one after another.
        /// </summary>
        public async Task RemoveChipIds(string tenantId, string[] ids)
        {
            var isOnBranchTenant = await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false);
            if (isOnBranchTenant == false)
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var result = await Repository.FindByIds<Asset>(Tenant.Any, ids, callerMethodName: "RemoveChipIds");
            await EnsureAssetTenantsOnMyBranchHierarchy(result);
            foreach (var asset in result)
            {
                asset.RemoveChipIds();
                await Repository.Update(asset.TenantId, asset.Id, asset, callerMethodName: "RemoveChipIds");
            }
        }

        /// <summary>
        /// Besides removing chip ids, records a Scrapped status stamped with the UTC time and the
        /// current user's name, sets CurrentStatus to match and clears CustomStatusId to an empty
        /// string.
        /// </summary>
        public async Task RemoveChipIdsAndScrap(string tenantId, string[] ids)
        {
            var isOnBranchTenant = await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false);
            if (isOnBranchTenant == false)
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var result = await Repository.FindByIds<Asset>(Tenant.Any, ids, callerMethodName: "RemoveChipIdsAndScrap");
            await EnsureAssetTenantsOnMyBranchHierarchy(result);
            foreach (var asset in result)
            {
                asset.RemoveChipIds();
                asset.SetStatus(new AssetStatus
                {
                    Date = DateTime.UtcNow,
                    Status = AssetStatusType.Scrapped,
                    UpdatedBy = CurrentUser.Name
                });
                asset.CurrentStatus = AssetStatusType.Scrapped;
                asset.CustomStatusId = string.Empty;
                await Repository.Update(asset.TenantId, asset.Id, asset, callerMethodName: "RemoveChipIdsAndScrap");
            }
        }

        /// <summary>
        /// Checks each distinct asset tenant once and throws on the first that is not on the
        /// current user's branch hierarchy. An empty sequence passes.
        /// </summary>
        private async Task EnsureAssetTenantsOnMyBranchHierarchy(IEnumerable<Asset> assets)
        {
            foreach (var assetTenantId in assets.Select(a => a.TenantId).Distinct())
            {
                var isOnBranchTenant = await _tenantDomainService.IsTenantOnMyBranchHierarchy(assetTenantId, false);
                if (isOnBranchTenant == false)
                {
                    throw new TESSALinkException("You do not have access to this tenant's data.");
                }
            }
        }

        /// <summary>
        /// Adapts IAsset arrays to the projection overload, which ResolveDependencies also calls,
        /// and casts the result back. Every element must implement IAssetProjection, or the cast
        /// throws.
        /// </summary>
        public async Task<IAsset[]> ResolveSchedulerStatus(IAsset[] assets)
        {
            return (await ResolveSchedulerStatus(assets.Cast<IAssetProjection>().ToArray()).ConfigureAwait(false)).Cast<IAsset>().ToArray();
        }
    }
}
