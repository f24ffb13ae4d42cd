/*
 * Searches, updates and computes schedule statuses for assets. ResolveSchedulerStatus works out a
 * due status for each templated schedule from the current tenant's due-date preferences and
 * today's UTC date. It then copies the earliest frequency-bound schedule's due date and status
 * onto the asset. The criteria-based Search unions three queries (by eco circle, owner and tenant)
 * over the caller's branch tenants, and the number/serial search runs it twice and merges the
 * results. Transfer and Update apply owner, location, eco circle and status changes, record
 * location history, and report metadata changes when the unit of work supports synchronization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Services.EmailService;
using PribeVio.Ignite.Synchronization;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.CustomStatuses;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.Ignite.Intervals;
using System.Linq.Expressions;
using PribeVio.Ignite.Jobs;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Domain
{
    public partial class AssetDomainService : DomainService<Asset, AssetProjection>, IAssetDomainService
    {
        /// <summary>
        /// Statuses are written onto the passed schedules and assets in place, and the same array
        /// is returned. An empty array skips the preference lookup entirely. Preferences come from
        /// the current user's tenant, not from each asset's tenant.
        /// </summary>
        public async Task<IAssetProjection[]> ResolveSchedulerStatus(IAssetProjection[] assets)
        {
            if (assets.Length > 0)
            {
                var tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(this._currentUser.TenantId);
                // Each element is cast to AssetProjection by the loop variable. Assets without
                // schedules are left untouched, including their NextDueDate.
                foreach (AssetProjection asset in assets.Where(n => n.Schedules != null && n.Schedules.Any()))
                {
                    foreach (var schedule in asset.Schedules)
                    {
                        // Schedules without a template id keep whatever DueStatus they already
                        // had.
                        if (!string.IsNullOrEmpty(schedule.TemplateId))
                        {

                            var currentDate = DateTime.UtcNow.Date;
                            // SetDueDate runs before schedule.DueDate is read, so every check
                            // below uses the due date it leaves on the schedule.
                            SetDueDate(schedule, tenantPreferences);

                            // A schedule missing its frequency, unit or type is Current under the
                            // NoFrequency preference. Otherwise it is Current only when its last
                            // completion falls on or after the due date, and Overdue if not.
                            if (schedule.Frequency == null || schedule.Frequency.Unit == null || schedule.Frequency.Type == null)
                            {
                                if (tenantPreferences.DueDateCalculationType == DueDateCalculationType.NoFrequency)
                                {
                                    schedule.DueStatus = DueStatus.Current;
                                    continue;
                                }
                                if (schedule.LastCompletedDate.HasValue && schedule.LastCompletedDate.Value.Date >= schedule.DueDate.Date)
                                {
                                    schedule.DueStatus = DueStatus.Current;
                                    continue;
                                }
                                schedule.DueStatus = DueStatus.Overdue;
                                continue;
                            }

                            // Under dynamic calculation, a due date already before today is
                            // Overdue at once, without looking at the warning window or
                            // completions.
                            if (tenantPreferences.DueDateCalculationType == DueDateCalculationType.DynamicCalculation && schedule.DueDate < currentDate)
                                schedule.DueStatus = DueStatus.Overdue;
                            else
                            {
                                // The cycle start and the warning date are both derived from the
                                // due date. The warning date can be null, and then the Due state
                                // can never be reached.
                                var dueDate = GetDueStartCicle(schedule.DueDate, schedule);
                                var warningDate = GetWarningDate(schedule.DueDate, schedule);
                                // A completion inside the current cycle (after its start and no
                                // later than the due date), or a cycle that starts on its due
                                // date, gives Due inside the warning window. Otherwise it gives
                                // Current, even once the due date has passed.
                                if (
                                    schedule.LastCompletedDate.HasValue && schedule.LastCompletedDate.Value > dueDate && schedule.LastCompletedDate.Value <= schedule.DueDate
                                    || dueDate.Date == schedule.DueDate.Date
                                    )
                                {
                                    if (warningDate != null && currentDate >= warningDate.Value.Date && currentDate <= schedule.DueDate)
                                    {
                                        schedule.DueStatus = DueStatus.Due;
                                        continue;
                                    }
                                    else
                                    {
                                        schedule.DueStatus = DueStatus.Current;
                                        continue;
                                    }
                                }
                                // Without such a completion the order is: Due inside the warning
                                // window, Overdue past the due date, Current before the window.
                                // For example, with the due date on day 10 and the warning on day
                                // 3, today on day 5 gives Due, day 12 gives Overdue and day 1
                                // gives Current.
                                if (warningDate != null && currentDate >= warningDate.Value.Date && currentDate <= schedule.DueDate)
                                {
                                    schedule.DueStatus = DueStatus.Due;
                                    continue;
                                }

                                if (currentDate > schedule.DueDate)
                                    schedule.DueStatus = DueStatus.Overdue;
                                else
                                    schedule.DueStatus = DueStatus.Current;
                            }
                        }
                    }

                    if (asset.Schedules != null)
                    {
                        // Only schedules with a template id and a complete frequency count towards
                        // the asset's next due date. Schedules handled by the no-frequency branch
                        // above get a status but never set NextDueDate.
                        int count = asset.Schedules.Where(n => n.TemplateId != null && n.Frequency != null && n.Frequency.Type != null && n.Frequency.Unit != null).Count();

                        if (count > 0)
                        {
                            // The earliest due date wins. Ties keep the first schedule in list
                            // order, because OrderBy is a stable sort.
                            var scheduleByDueDate = asset
                                                    .Schedules
                                                    .Where(n => n.TemplateId != null && n.Frequency != null && n.Frequency.Type != null && n.Frequency.Unit != null)
                                                    .OrderBy(n => n.DueDate)
                                                    .FirstOrDefault();

                            if (scheduleByDueDate != null)
                            {
                                asset.NextDueDate = scheduleByDueDate.DueDate;
                                asset.NextDueStatus = scheduleByDueDate.DueStatus;
                            }
                        }
                    }


                }
            }


            return assets;
        }

        /// <summary>
        /// The branch tenants of tenantId, taken recursively when asked, define the scope. An asset
        /// matches if it meets the criteria and also lies in an eco circle tied to those tenants,
        /// is owned by one of them, or belongs to one of them.
        /// </summary>
        public async Task<IAsset[]> Search(string tenantId, ISearchCriteria<Asset> searchCriteria, bool resolveDependencies = true, bool resolveFormsDependencies = false, bool recursive = false, bool resolveChildDependencies = false)
        {
            var tenants = await _tenantDomainService.GetBranches(tenantId, recursive);
            var tenantIds = tenants.Select(x => x.Id).ToArray();

            var ecocircles = await base.UnitOfWork.GetRepository<EcoCircle>().GetAll();
            // An eco circle counts when its own tenant or any of its tenant associations is in the
            // branch set. All eco circles are loaded and filtered in memory.
            var ecocircleIds = ecocircles.Where(x => tenantIds.Contains(x.TenantId) || x.TenantAssociations.Any(y => tenantIds.Contains(y.TenantId))).ToArray().Select(x => x.Id).ToArray();

            var ecocircleQuery = SearchCriteriaItem<Asset>.CreateNew("ecoCircleId", SearchCriteriaOperation.In, ecocircleIds);
            var ownerIdQuery = SearchCriteriaItem<Asset>.CreateNew("ownerId", SearchCriteriaOperation.In, tenantIds);
            var tenantIdQuery = SearchCriteriaItem<Asset>.CreateNew("tenantId", SearchCriteriaOperation.In, tenantIds);

            // BuildAdvancedFilters replaces searchCriteria with a copy stripped of attribute
            // items. The three builders below therefore see only the plain criteria plus the
            // attribute filter it returns.
            var advancedFilter = BuildAdvancedFilters(ref searchCriteria);

            var assetsFromEcoCircle = new SearchCriteriaExpressionBuilder<Asset>().AddSearchCriteria(searchCriteria).AddAdvanceFilters(advancedFilter).AddSearchCriteriaItem(ecocircleQuery).Build();
            var assetsFromOwners = new SearchCriteriaExpressionBuilder<Asset>().AddSearchCriteria(searchCriteria).AddAdvanceFilters(advancedFilter).AddSearchCriteriaItem(ownerIdQuery).Build();
            var myTenantAssets = new SearchCriteriaExpressionBuilder<Asset>().AddSearchCriteria(searchCriteria).AddAdvanceFilters(advancedFilter).AddSearchCriteriaItem(tenantIdQuery).Build();

            // The three queries go to the repository's Union with Tenant.Any and the page size and
            // number taken from the criteria.
            var results = await Repository.Union(Tenant.Any, null, searchCriteria.PageSize, searchCriteria.PageNumber,
                    new DomainEntityQuery<Asset>[] {
                    DomainEntityQuery<Asset>.CreateNew(assetsFromEcoCircle, null),
                    DomainEntityQuery<Asset>.CreateNew(assetsFromOwners, null),
                    DomainEntityQuery<Asset>.CreateNew(myTenantAssets, null)
                    });
            IAsset[] resultEntities = results;
            if (resolveDependencies)
                resultEntities = await this.ResolveDependencies(false, resultEntities);
            if (resolveFormsDependencies)
                resultEntities = await this.ResolveFormsDependencies(tenantId, resultEntities);

            // Child dependencies resolve attributes and then forms, after any resolution already
            // chosen by the other flags.
            if (resolveChildDependencies)
            {
                resultEntities = await this.ResolveAttributesDependencies(resultEntities);
                resultEntities = await this.ResolveFormsDependencies(tenantId, resultEntities);
            }
            // Sorting by newest creation date happens after retrieval, so it orders only the
            // returned results.
            return resultEntities.OrderByDescending(n => n.CreationDate).ToArray();
        }

        public async Task<IAsset[]> Search(string tenantId, Expression<Func<Asset, bool>> expression, bool resolveDependecies = true, bool resolveFormsDependencies = false, bool recursive = false)
        {
            // Unlike the criteria search, this overload queries tenantId directly through
            // Repository.Find, with no branch or eco circle expansion.
            var results = await Repository.Find(tenantId, expression);

            IAsset[] resultEntities = results;
            if (resolveDependecies)
                resultEntities = await this.ResolveDependencies(false, resultEntities);
            if (resolveFormsDependencies)
                resultEntities = await this.ResolveFormsDependencies(tenantId, resultEntities);

            return resultEntities.OrderByDescending(n => n.CreationDate).ToArray();
        }

        public async Task<IAsset[]> SearchByNumberOrSerialNumber(string tenantId, string numberOrSerialNumber, int? pageNumber, int? pageSize, bool resolveDependecies = true, bool resolveFormsDependencies = false, bool recursive = false, bool useContains = true)
        {

            // The same text is searched in both the number and the serial number.
            return await SearchByNumberOrSerialNumber(tenantId, numberOrSerialNumber, numberOrSerialNumber, pageNumber, pageSize, resolveDependecies, resolveFormsDependencies, recursive, useContains);
        }

        /// <summary>
        /// Two separate searches run, one on number and one on serial number, each paged on its
        /// own, so one call can return up to twice pageSize assets. useContains chooses substring
        /// matching over exact equality. Enumerable.Union drops repeats under the elements' default
        /// equality and keeps number matches first, each group newest-first.
        /// </summary>
        public async Task<IAsset[]> SearchByNumberOrSerialNumber(string tenantId, string number, string serialNumber, int? pageNumber, int? pageSize, bool resolveDependecies = true, bool resolveFormsDependencies = false, bool recursive = false, bool useContains = true)
        {

            var searchExpression = new SearchCriteriaExpressionBuilder<Asset>()
                            .AddSearchCriteriaItem("number", useContains ? SearchCriteriaOperation.Contains : SearchCriteriaOperation.Equal, number);

            searchExpression.SearchCriteria.PageNumber = pageNumber;
            searchExpression.SearchCriteria.PageSize = pageSize;

            // Child dependency resolution is always off for these searches.
            var resultsByNumber = await this.Search(tenantId, searchExpression.SearchCriteria, resolveDependecies, resolveFormsDependencies, recursive, false);

            var searchExpression2 = new SearchCriteriaExpressionBuilder<Asset>()
                            .AddSearchCriteriaItem("serialNumber", useContains ? SearchCriteriaOperation.Contains : SearchCriteriaOperation.Equal, serialNumber);
            searchExpression2.SearchCriteria.PageNumber = pageNumber;
            searchExpression2.SearchCriteria.PageSize = pageSize;

            var resultsBySearialNumber = await this.Search(tenantId, searchExpression2.SearchCriteria, resolveDependecies, resolveFormsDependencies, recursive, false);

            return resultsByNumber.Union(resultsBySearialNumber).ToArray();
        }

        public async Task<int> SearchCount(string tenantId, ISearchCriteria<AssetProjection> searchCriteria, bool recursive = false)
        {
            // Builds the projection queries for the tenant scope, and the repository counts across
            // their union with Tenant.Any.
            var externalCriteria = await InternalBuildProjectQueries(tenantId, searchCriteria, recursive, false);
            return await base.Repository.UnionCount(Tenant.Any, externalCriteria);

        }

        public async Task Transfer(string[] ids, string ownerId, string locationId)
        {


            // Assets are loaded by id across all tenants. Each one is transferred and saved
            // individually, even when its owner and location already match.
            var assets = await this.Repository.FindByIds<Asset>(Tenant.Any, ids);
            foreach (var asset in assets)
            {
                // The metadata change is reported only when owner or location differ, and it is
                // reported before Transfer runs on the asset.
                if (asset.OwnerId != ownerId || asset.LocationId != locationId)
                {
                    var synchronizationUnitOfWork = this.UnitOfWork as ISynchronizationUnitOfWork;
                    if (synchronizationUnitOfWork != null)
                        await synchronizationUnitOfWork.ReportChangeOnMetadata(asset.TenantId, asset.Id, asset);
                }
                asset.Transfer(ownerId, locationId);
                await this.Repository.Update(asset.TenantId, asset.Id, asset);
            }
        }

        /// <summary>
        /// Checks run in this order: the caller must reach tenantId in its branch hierarchy,
        /// duplicates are checked unless turned off, and the stored asset's tenant or owner must be
        /// among the branch tenants. Eco circle, location, status and the remaining fields are then
        /// applied. The asset is saved and returned with its dependencies and attributes resolved.
        /// </summary>
        public async Task<IAsset> Update(string tenantId, string id, IAsset asset, bool updateOwnerRelationship = false, bool resolveDependencies = true, bool validateDuplicates = true)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            if (validateDuplicates)
            {
                await CheckForDuplicates(tenantId, id, asset);
            }

            // The stored asset is looked up without a tenant filter. Access is decided by the
            // branch check that follows.
            var existingAsset = await Repository.FindById(null, id);

            var branchTenantIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);
            var isAssetOwnedByMyBranches = branchTenantIds.Contains(existingAsset.TenantId) || branchTenantIds.Contains(existingAsset.OwnerId);
            if (!isAssetOwnedByMyBranches)
            {
                throw new TESSALinkException("This Asset cannot be retrieved because you do not have access.");
            }

            // Only a real change calls UpdateEcoCircle. Clearing the eco circle passes the old one
            // with true; setting or changing it passes the new one with false.
            if (!string.IsNullOrEmpty(asset.EcoCircleId) || !string.IsNullOrEmpty(existingAsset.EcoCircleId))
            {
                if (asset.EcoCircleId != existingAsset.EcoCircleId)
                {
                    if (string.IsNullOrEmpty(asset.EcoCircleId) == true)
                        await this.UpdateEcoCircle(existingAsset.Id, existingAsset.EcoCircleId, true);
                    else
                        await this.UpdateEcoCircle(existingAsset.Id, asset.EcoCircleId, false);
                }
            }

            
            if (asset.OwnerId != existingAsset.OwnerId || asset.LocationId != existingAsset.LocationId)
            {
                // The location history records the old owner and location, read before
                // existingAsset.Update applies the new ones.
                var location = await _locationDomainService.GetById(existingAsset.OwnerId, existingAsset.LocationId);
                await AddLocationHistory(existingAsset, location);
                if (updateOwnerRelationship)
                {
                    await MoveParentAndChildren(tenantId, id, asset.OwnerId, asset.LocationId);
                }

                var synchronizationUnitOfWork = this.UnitOfWork as ISynchronizationUnitOfWork;
                // The reported metadata is the stored asset before the incoming values are
                // applied.
                if (synchronizationUnitOfWork != null)
                    await synchronizationUnitOfWork.ReportChangeOnMetadata(existingAsset.TenantId, id, existingAsset);
            }

            // A change of either the status or the custom status adds a status entry. The custom
            // status name stays empty when no id is given or the id is not found.
            if (asset.CurrentStatus != existingAsset.CurrentStatus || asset.CustomStatusId != existingAsset.CustomStatusId)
            {
                var customStatus = string.Empty;
                if (!string.IsNullOrEmpty(asset.CustomStatusId))
                {
                    var customStatusFound = await _customStatusDomainService.GetById(asset.CustomStatusId);
                    if (customStatusFound != null)
                        customStatus = customStatusFound.Name;
                }

                existingAsset = existingAsset.SetStatus(new AssetStatus
                {
                    Status = asset.CurrentStatus,
                    UpdatedBy = _currentUser.Name,
                    Date = DateTime.UtcNow,
                    CustomStatus = customStatus
                });
            }

            // Update and the Set methods return the asset, which is reassigned each time, so their
            // results must be kept.
            existingAsset = existingAsset.Update(asset);

            // When both coordinates are still empty after the update, the asset takes its
            // location's coordinates.
            if (existingAsset.Latitude == null && existingAsset.Longitude == null)
            {
                var location = await _locationDomainService.GetById(existingAsset.OwnerId, existingAsset.LocationId);
                existingAsset = existingAsset.SetCoordinates(location.Latitude, location.Longitude);
            }

            await Repository.Update(existingAsset.TenantId, id, existingAsset);

            // Dependencies resolve with true here, unlike the false used by the searches, and
            // attributes are resolved afterwards.
            var result = await this.ResolveDependencies(true, new IAsset[] { existingAsset });
            result = await ResolveAttributesDependencies(result);
            return result.FirstOrDefault();
        }
    }
}
