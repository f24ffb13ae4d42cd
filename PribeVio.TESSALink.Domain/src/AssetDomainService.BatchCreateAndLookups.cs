/*
 * Creates assets in batches, edits their properties in bulk, and looks them up by id, parent,
 * barcode, chip id, number or serial number. Several public methods first ask the tenant service
 * whether the tenant is on the caller's branch hierarchy and throw if it is not. Lookups by id or
 * parent then pass the loaded entities through EnsureAssetsAccessible, which accepts an asset when
 * its tenant or owner is in the branch tree or its eco circle belongs to a tenant there. Results
 * go through ResolveDependencies, and optionally the attribute, attachment and form resolvers,
 * before they are returned. Writes check all input first, then start one task per asset and await
 * them together.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Extensions;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Dashboard;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tasks;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using PribeVio.TESSALink.WebApi.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public partial class AssetDomainService : DomainService<Asset, AssetProjection>, IAssetDomainService
    {
        /// <summary>
        /// Creates every asset in the batch for the tenant. Number clashes and bad owner or
        /// location pairs throw before any creation task starts.
        /// </summary>
        public async Task<IAsset[]> CreateNew(string tenantId, IAsset[] assets)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }
            
            var processStart = DateTime.UtcNow;
            var copyAttachments = false;
            // Numbers are lower-cased and trimmed on both sides of the repository match, so "AB-1
            // " and "ab-1" count as the same number.
            var assetNumbers = assets.Select(n => n.Number.ToLower().Trim()).ToArray();
            var existingAssets = await this.Repository.Find(tenantId, x => assetNumbers.Contains(x.Number.ToLower().Trim()), null, null, "CreateNew");
            // Only the first clashing number is named in the error, even when several clash.
            if (existingAssets.Any())
            {
                throw new TESSALinkException("Asset Number '" + existingAssets.First().Number + "' already exists, please change its number and try again.");
            }
            // Grouping by the owner and location pair means each distinct pair is checked once; 10
            // assets spread over 2 pairs cost 2 pairs of lookups instead of 10.
            var ownerLocationList = assets.GroupBy(n => new
            {
                OwnerId = n.OwnerId,
                LocationId = n.LocationId
            }).Select(n => new
            {
                OwnerId = n.Key.OwnerId,
                LocationId = n.Key.LocationId
            });
            foreach (var ownerLocation in ownerLocationList)
            {
                // An owner equal to the tenant needs no customer check; any other owner must be
                // found as a customer of the tenant.
                if (ownerLocation.OwnerId != tenantId)
                {
                    if ((await _tenantDomainService.GetCustomerById(tenantId, ownerLocation.OwnerId)) == null)
                    {
                        throw new TESSALinkException("Invalid Asset Owner.");
                    }
                }
                // The location is looked up under the owner, not the tenant, so the location must
                // belong to the asset's owner.
                if ((await _locationDomainService.GetById(ownerLocation.OwnerId, ownerLocation.LocationId)) == null)
                {
                    throw new TESSALinkException("Invalid Asset Location.");
                }
            }
            var taskList = new List<Task<Asset>>();
            foreach (var n in assets)
            {
                var newAsset = Asset.CreateNew(tenantId, n);
                // Coordinates come from the location only when both latitude and longitude are
                // missing; an asset with just one of them set keeps its values as given.
                if (!(newAsset.Latitude.HasValue))
                {
                    if (!(newAsset.Longitude.HasValue))
                    {
                        // The loop above already threw for any pair whose location lookup returned
                        // null, so this location is expected to be present.
                        ILocation location = await this._locationDomainService.GetById(newAsset.OwnerId, newAsset.LocationId);
                        newAsset = newAsset.SetCoordinates(location.Latitude, location.Longitude);
                    }
                }
                // The task is added without being awaited, so the creations run concurrently and
                // are collected below.
                taskList.Add(this.InternalCreateMultiple(tenantId, newAsset, copyAttachments));
                // The first asset is created with copyAttachments false, and every later asset
                // with true.
                copyAttachments = true;
            }
            // WhenAll returns results in taskList order, so processedAssets lines up with the
            // input order; a failure in any creation faults this await.
            Asset[] processedAssets = await Task.WhenAll(taskList);
            
            IAsset[] result = await this.ResolveDependencies(false, processedAssets);
            
            this.InstrumentAssetTrackEvent("Asset - Create Multiple", tenantId, assets.Length, processStart);
            return result;
        }
        
        /// <summary>
        /// Applies one set of basic properties to each listed asset, and saves each under that
        /// asset's own tenant.
        /// </summary>
        public async Task EditProperties(string tenantId, BasicAssetProperties simpleAsset, string[] assetIds, bool updateOwnerRelationship = false)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }
            
            var processStart = DateTime.UtcNow;
            // Assets are loaded without a tenant filter, so access is checked separately on the
            // next line.
            var assets = await this.Repository.FindByIds<Asset>(null, assetIds, "EditProperties");
            await this.EnsureAssetsAccessible(tenantId, assets, "EditProperties");
            // Ownership changes are refused when an owner is given, at least one asset was created
            // by a tenant other than the current user's, and at least one asset has a different
            // owner. The two Any checks can match different assets. Example: asset A from another
            // tenant owned by X, asset B owned by Y, new owner X gives a throw.
            if ((!string.IsNullOrEmpty(simpleAsset.OwnerId) && assets.Any(n => n.TenantId != _currentUser.TenantId) && assets.Any(n => n.OwnerId != simpleAsset.OwnerId)))
            {
                throw new TESSALinkException("Only the creator of the selected assets may change their ownership.");
            }
            var taskList = new List<Task<IAsset>>();
            foreach (var id in assetIds)
            {
                // Single throws if an id did not load or matches more than one loaded asset.
                var asset = assets.Single(n => n.Id == id);
                // Each asset gets its own deep copy because schedules are changed per asset below.
                // Without it, ids and tenant ids set for one asset would carry over into the
                // shared input and into the other assets.
                var assetProperties = simpleAsset.DeepClone();
                // For assets owned by another tenant, each schedule gets a fresh id and that
                // tenant's id, and its template is swapped for the matching template obtained in
                // that tenant.
                if (asset.TenantId != tenantId)
                {
                    if (assetProperties.Schedules != null)
                    {
                        if (assetProperties.Schedules.Any())
                        {
                            foreach (var schedule in assetProperties.Schedules)
                            {
                                schedule.Id = string.Format("assetSchedule::{0}", Guid.NewGuid());
                                schedule.TenantId = asset.TenantId;
                                // A "formTemplate::" prefix selects a form template; any other
                                // template id is treated as a workflow template.
                                if (schedule.TemplateId.StartsWith("formTemplate::"))
                                {
                                    IFormTemplate formTemplate = await _formTemplateDomainService.GetOrDistributeFormTemplate(tenantId, asset.TenantId, schedule.TemplateId);
                                    schedule.TemplateId = ((DomainEntity)(formTemplate)).Id;
                                }
                                else
                                {
                                    IWorkflowTemplate workflowTemplate = await _workflowTemplateDomainService.GetOrDistributeWorkflowTemplate(tenantId, asset.TenantId, schedule.TemplateId);
                                    schedule.TemplateId = ((DomainEntity)(workflowTemplate)).Id;
                                }
                            }
                        }
                    }
                }
                var edited = Asset.UpdateFromBasicAsset(asset, assetProperties);
                // The update runs under the asset's tenant, not the caller's tenantId, because
                // mass edits can span tenants.
                taskList.Add(this.UpdateProperties(asset.TenantId, id, edited, updateOwnerRelationship));
            }
            await Task.WhenAll(taskList);
            this.InstrumentEditProperties("Asset - Mass Action - Edit Properties", tenantId, simpleAsset, assetIds.Length, processStart);
        }
        
        public async Task<bool> Exists(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }
            
            return await this.Repository.Exists(tenantId, id);
        }
        
        /// <summary>
        /// Unlike the overload above, this performs no hierarchy check and passes the predicate
        /// straight to the repository.
        /// </summary>
        public async Task<bool> Exists(string tenantId, System.Linq.Expressions.Expression<Func<Asset, bool>> prediacte)
        {
            return await this.Repository.Exists(tenantId, prediacte);
        }
        
        /// <summary>
        /// Returns the assets of every branch tenant of tenantId, the assets those tenants own, and
        /// the assets in eco circles linked to those tenants, with a fixed set of fields.
        /// </summary>
        public async Task<IAsset[]> GetAssetsByStringQuery(string tenantId, bool resolveDependecies = true)
        {
            var branches = await _tenantDomainService.GetBranches(tenantId, true);
            // Distinct keeps each tenant id once in the $1 list.
            var tenantIds = branches.Select(x => ((DomainEntity)(x)).Id).Distinct().ToArray();
            // A circle counts when one of the tenants owns it or appears among its tenant
            // associations.
            var ecoCircleIds = (await this.UnitOfWork.GetRepository<EcoCircle>().Find(x => tenantIds.Contains(x.TenantId) || x.TenantAssociations.Any(y => tenantIds.Contains(y.TenantId)), null, null, "GetAssetsByStringQuery")).Select(x => x.Id).ToArray();
            // Each arm matches one route to visibility: creator tenant, owner, or eco circle.
            // UNION merges identical rows, so an asset reached by two routes appears once.
            string query = @"SELECT meta().id, {creationDate, currentStatus, ownerId, locationId, schedules, tenantId, creatorId, status} as contents
                            FROM `[bucketName]` as `Extent1`
                            WHERE `Extent1`.`type` = $type AND NOT `Extent1`.`isDeleted`
                            AND `Extent1`.`tenantId` in $1
                        UNION
                        SELECT meta().id, {creationDate, currentStatus, ownerId, locationId, schedules, tenantId, creatorId, status} as contents
                            FROM `[bucketName]` as `Extent1`
                            WHERE `Extent1`.`type` = $type AND NOT `Extent1`.`isDeleted`
                            AND `Extent1`.`ownerId`  in $1
                        UNION
                        SELECT meta().id, {creationDate, currentStatus, ownerId, locationId, schedules, tenantId, creatorId, status} as contents
                            FROM `[bucketName]` as `Extent1`
                            WHERE `Extent1`.`type` = $type AND NOT `Extent1`.`isDeleted`
                            AND `Extent1`.`ecoCircleId`  in $2 ";
        
            // Array order binds the parameters: tenantIds fills $1 and ecoCircleIds fills $2.
            var result = await this.Repository.Query(query, new object[] { tenantIds, ecoCircleIds });
            if (resolveDependecies)
            {
                return await this.ResolveDependencies(false, result.ToArray());
            }
            return result;
        }
        
        public async Task<IAsset[]> GetByBarcode(string barcode)
        {
            var entities = await this.Repository.Find(x => x.Barcode == barcode, null, null, "GetByBarcode");
            return await this.ResolveDependencies(false, entities);
        }
        
        public async Task<IAsset[]> GetByChipId(string chipId)
        {
            // ChipId holds several values; an asset matches when any of its chip ids equals the
            // argument.
            var entities = await this.Repository.Find(x => x.ChipId.Any(y => y == chipId), null, null, "GetByChipId");
            return await this.ResolveDependencies(false, entities);
        }
        
        /// <summary>
        /// Returns null for an empty id and throws not-found for an unknown one. Otherwise it
        /// applies two access checks, one for tenantId and one for the current user, before
        /// optionally resolving attributes, attachments and forms.
        /// </summary>
        public async Task<IAsset> GetById(string tenantId, string id, bool resolveChildDependencies = false)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            // The asset is loaded with Tenant.Any, so the visibility rules below are the only
            // tenant restriction.
            var assetEntity = await this.Repository.FindById(Tenant.Any, id, "GetById");
            if ((assetEntity == null))
            {
                throw new TESSALinkNotFoundException(("Asset with id '" + (id + "' was not found.")));
            }
            var branchTree = await _tenantDomainService.GetHierarchyBranchIds(tenantId);
            // Every eco circle is loaded and filtered in memory to those owned by or associated
            // with a tenant in the branch tree.
            var circles = (await this.UnitOfWork.GetRepository<EcoCircle>().GetAll("GetById")).Where(x => branchTree.Contains(x.TenantId) || x.TenantAssociations.Any(y => branchTree.Contains(y.TenantId))).ToArray();
            var ecoCircles = circles.Select(n => n.Id).Distinct().ToArray();
            // Access is granted when the asset's tenant or owner is in the branch tree, or its eco
            // circle is one of the circles found above.
            if ((!(branchTree.Contains(assetEntity.TenantId) || (branchTree.Contains(assetEntity.OwnerId) || ecoCircles.Any(n => (n == assetEntity.EcoCircleId))))))
            {
                throw new TESSALinkException("This Asset cannot be retrieved because you do not have access.");
            }
            var outputEntity = (await this.ResolveDependencies(true, new Asset[] { assetEntity })).FirstOrDefault();
            // A second check applies when the current user's tenant is neither the owner nor the
            // creator and the asset is not shown by its eco circle. The current user's own
            // hierarchy must then contain the owner or the creator tenant.
            if (((outputEntity.OwnerId != base.CurrentUser.TenantId) && ((((Asset)(outputEntity)).TenantId != base.CurrentUser.TenantId) && !assetEntity.IsShownByEcoCircle)))
            {
                if (!(await _tenantDomainService.GetHierarchyBranchIds(base.CurrentUser.TenantId)).Any(n => (n == outputEntity.OwnerId) || (n == ((Asset)(outputEntity)).TenantId)))
                {
                    throw new TESSALinkException("You do not have access to this tenant's data.");
                }
            }
            if (!resolveChildDependencies)
            {
                return outputEntity;
            }
            // Child resolution runs in order: attributes, then attachments, then forms, each fed
            // the previous single-element result.
            outputEntity = (await this.ResolveAttributesDependencies(new IAsset[] { outputEntity })).FirstOrDefault();
            outputEntity = (await this.ResolveAttachmentsDependencies(tenantId, new IAsset[] { outputEntity })).FirstOrDefault();
            return (await this.ResolveFormsDependencies(tenantId, new IAsset[] { outputEntity })).FirstOrDefault();
        }
        
        /// <summary>
        /// This overload performs no tenant or hierarchy checks.
        /// </summary>
        public async Task<IAsset> GetById(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            var assetEntity = await this.Repository.FindById(Tenant.Any, id, "GetById");
            if ((assetEntity == null))
            {
                throw new TESSALinkNotFoundException(("Asset with id '" + (id + "' was not found.")));
            }
            return (await this.ResolveDependencies(true, new Asset[] { assetEntity })).FirstOrDefault();
        }
        
        /// <summary>
        /// Tries four identifiers in turn and returns the first non-empty match: number (trimmed,
        /// case-insensitive), barcode, serial number (exact match), then chip id.
        /// </summary>
        public async Task<IAsset[]> GetByIdentifiers(string query)
        {
            var entities = await this.Repository.Find(x => x.Number.Trim().ToLower() == query.Trim().ToLower(), null, null, "GetByIdentifiers");
            IAsset[] assets = entities;
            if ((assets != null))
            {
                if (assets.Any())
                {
                    return await this.ResolveDependencies(false, assets);
                }
            }
            assets = await this.GetByBarcode(query);
            if ((assets != null))
            {
                if (assets.Any())
                {
                    return await this.ResolveDependencies(false, assets);
                }
            }
            entities = await this.Repository.Find(x => x.SerialNumber == query, null, null, "GetByIdentifiers");
            assets = entities;
            if ((assets != null))
            {
                if (assets.Any())
                {
                    return await this.ResolveDependencies(false, assets);
                }
            }
            assets = await this.GetByChipId(query);
            if ((assets != null))
            {
                if (assets.Any())
                {
                    return await this.ResolveDependencies(false, assets);
                }
            }
            // No match returns null rather than an empty array.
            return null;
        }
        
        public async Task<IAsset[]> GetByIds(string tenantId, string[] ids, bool resolveDependecies = true, bool resolveAttributesDependecies = false, bool resolveFormDependencies = false)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }
            IAsset[] outputEntities;
            var entities = await this.Repository.FindByIds<Asset>(Tenant.Any, ids, "GetByIds");
            await this.EnsureAssetsAccessible(tenantId, entities, "GetByIds");
            outputEntities = entities;
            // The attribute and form flags are honoured only when resolveDependecies is true;
            // otherwise the raw entities are returned.
            if (resolveDependecies)
            {
                outputEntities = await this.ResolveDependencies(false, outputEntities);
                if (resolveAttributesDependecies)
                {
                    outputEntities = await this.ResolveAttributesDependencies(outputEntities);
                }
                if (resolveFormDependencies)
                {
                    outputEntities = await this.ResolveFormsDependencies(tenantId, outputEntities);
                }
            }
            return outputEntities;
        }
        
        /// <summary>
        /// Throws if any single asset is outside the tenant's reach, so one inaccessible id fails
        /// the whole set.
        /// </summary>
        private async Task EnsureAssetsAccessible(string tenantId, IEnumerable<Asset> assets, string operation)
        {
            var assetList = (assets ?? Enumerable.Empty<Asset>()).Where(n => n != null).ToArray();
            // Null entries are dropped first. An empty set or Tenant.Any skips the check entirely.
            if (!assetList.Any() || tenantId == Tenant.Any)
            {
                return;
            }
            var branchTree = await _tenantDomainService.GetHierarchyBranchIds(tenantId);
            var ecoCircles = (await this.UnitOfWork.GetRepository<EcoCircle>().GetAll(operation)).Where(x => branchTree.Contains(x.TenantId) || x.TenantAssociations.Any(y => branchTree.Contains(y.TenantId))).Select(n => n.Id).Distinct().ToArray();
            // Example: branch tree {t1}, asset with tenant t2, owner t3 and no linked circle
            // fails; the same asset owned by t1 passes.
            if (assetList.Any(a => !(branchTree.Contains(a.TenantId) || branchTree.Contains(a.OwnerId) || ecoCircles.Any(n => n == a.EcoCircleId))))
            {
                throw new TESSALinkException("This Asset cannot be retrieved because you do not have access.");
            }
        }
        
        /// <summary>
        /// Returns direct children sorted by the sort criteria, or with isRecursive the whole
        /// subtree. Each level repeats the hierarchy and access checks using the child's own
        /// tenant.
        /// </summary>
        public async Task<IAsset[]> GetChildrenById(string tenantId, string id, bool isRecursive = false)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }
            var direct = await this.Repository.Find(x => x.ParentId == id, GetSortCriteria(), null, null, "GetChildrenById");
            await this.EnsureAssetsAccessible(tenantId, direct, "GetChildrenById");
            if (!isRecursive)
            {
                // Only the non-recursive result goes through ResolveDependencies; the recursive
                // result is returned as raw entities.
                return await this.ResolveDependencies(false, direct.ToArray());
            }
            var recursiveResult = direct.ToList();
            foreach (var d in direct)
            {
                // The recursive call returns the raw entity array, so the cast succeeds; a leaf
                // returns an empty array. Direct children come first, then each child's
                // descendants in turn.
                Asset[] subDirect = (await this.GetChildrenById(d.TenantId, d.Id, true)) as Asset[];
                recursiveResult.AddRange(subDirect.ToList());
            }
            return recursiveResult.ToArray();
        }
    }
}
