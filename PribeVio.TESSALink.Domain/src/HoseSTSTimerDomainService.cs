/*
 * Manages hose strings. Each one ties a location to a list of asset ids and keeps a history of
 * start and stop operations, and this service keeps the linked assets and audit forms in step with
 * it. Most public entry points first confirm that the tenant lies on the caller's branch
 * hierarchy, then read or write through the Repository inherited from DomainService. Changes to
 * membership or run state push a new status, location and owner onto the assets through the asset
 * service, then record one completed action form per asset through CreateActionForm. Results pass
 * through ResolveDependencies, which fills in tenant names, location names and asset objects
 * before returning.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.HoseStrings;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public class HoseSTSTimerDomainService : DomainService<HoseString>, IHoseSTSTimerDomainService
    {
        private readonly IAssetDomainService _assetDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly IFormDomainService _formDomainService;
        private readonly IFormTemplateDomainService _formTemplateDomainService;
        private readonly IFormTypeDomainService _formTypeDomainService;
        private readonly ILocationDomainService _locationDomainService;
        private readonly ITagDomainService _tagDomainService;
        private readonly ITenantDomainService _tenantDomainService;

        /// <summary>
        /// Every dependent domain service is taken as a proxy for the same application mode, so
        /// they all run in the mode this service was built for. The current user is kept directly
        /// and supplies the createdBy name on action forms.
        /// </summary>
        public HoseSTSTimerDomainService(IApplicationContext applicationContext, IApplicationMode applicationMode, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy) : base(applicationContext)
        {
            _locationDomainService = domainServiceProxy.GetServiceProxy<ILocationDomainService>(applicationMode.Mode);
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(applicationMode.Mode);
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(applicationMode.Mode);
            _formDomainService = domainServiceProxy.GetServiceProxy<IFormDomainService>(applicationMode.Mode);
            _formTemplateDomainService = domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>(applicationMode.Mode);
            _formTypeDomainService = domainServiceProxy.GetServiceProxy<IFormTypeDomainService>(applicationMode.Mode);
            _tagDomainService = domainServiceProxy.GetServiceProxy<ITagDomainService>(applicationMode.Mode);
            _currentUser = currentUser;
        }


        /// <summary>
        /// Adds asset ids to a hose string and moves both the new and the already attached assets
        /// to the hose string's location, owned by that location's tenant. Their status is Active
        /// while the string is started and Staged otherwise. Example: existing [A,B] plus new [B,C]
        /// edits A, B, B and C, then stores [A,B,C].
        /// </summary>
        public async Task<IHoseString> AddAssetsToHoseString(string tenantId, string hoseStringId, string[] assetIds)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            HoseString hoseString = await Repository.FindById(tenantId, hoseStringId);
            // The new assets are fetched before any edit so their details go on the Connection
            // forms; only these new assets get a form, not the existing ones.
            IAsset[] newAssets = await _assetDomainService.GetByIds(tenantId, assetIds, true, false, false);
            // A null AssetIds is treated as an empty list, so the AddRange and Distinct below work
            // on a hose string that has never held assets.
            List<string> existingAssetsList = hoseString.AssetIds?.ToList() ?? new List<string>();

            if (assetIds != null && assetIds.Any())
            {
                List<string> assetsToUpdate = assetIds.ToList();
                if (existingAssetsList.Any())
                {
                    // Existing ids are passed back through the asset service, so only the existing
                    // assets it still returns get their properties re-edited.
                    IAsset[] existingAssets = await _assetDomainService.GetByIds(tenantId, existingAssetsList.ToArray(), true, false, false);
                    assetsToUpdate.AddRange(existingAssets.Select(x => (x as Asset).Id).ToList());
                }
                // The location is read with Tenant.Any rather than tenantId, and its TenantId, not
                // the caller's tenantId, becomes the owner written onto every asset.
                Location hoseStringLocation = await _locationDomainService.GetById(Tenant.Any, hoseString.LocationId) as Location;

                BasicAssetProperties assetProperties = new BasicAssetProperties
                {
                    Status = new AssetStatus
                    {
                        Status = hoseString.CurrentOperationStatus == HoseStringOperationStatus.Started ? AssetStatusType.Active : AssetStatusType.Staged,
                        UpdatedBy = CurrentUser.Name,
                        Date = DateTime.UtcNow
                    },
                    LocationId = hoseStringLocation.Id,
                    OwnerId = hoseStringLocation.TenantId
                };
                await _assetDomainService.EditProperties(tenantId, assetProperties, assetsToUpdate.ToArray());
            }
            // This runs even when assetIds is empty, and CreateActionForm throws ArgumentException
            // for an empty asset list, so callers must pass at least one id that the asset service
            // resolves.
            await CreateActionForm(tenantId, "Connection", newAssets, hoseString);
            existingAssetsList.AddRange(assetIds);
            // Distinct keeps the stored id list free of repeats when an added id was already
            // attached.
            hoseString.SetAssetIds(existingAssetsList.Distinct().ToArray());

            // Saving through Update repeats the tenant check and the duplicate-location check and
            // returns the hose string with its dependencies resolved.
            return await Update(tenantId, hoseStringId, hoseString);
        }


        /// <summary>
        /// Creates a new hoseString.
        /// </summary>
        /// <param name="tenantId">The id of the tenant.</param>
        /// <param name="hoseString">The hoseString to create.</param>
        /// <returns>
        /// The created hoseString
        /// </returns>
        public async Task<IHoseString> CreateNew(string tenantId, IHoseString hoseString)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            // The entity is built before the uniqueness check. Within a tenant, only one hose
            // string may exist per location.
            HoseString newHoseString = HoseString.CreateNew(tenantId, hoseString);

            // Uniqueness is decided by LocationId inside tenantId only. The message reads the
            // incoming Location name, which may be null, and then prints blank.
            if (await Repository.Exists(tenantId, x => x.LocationId == hoseString.LocationId))
                throw new TESSALinkException($"HoseString {hoseString.Location?.Name} already exists.");

            await Repository.Add(tenantId, newHoseString);

            // First requires that both the tenant and the location of the new record resolve,
            // since ResolveDependencies joins on them.
            return (await ResolveDependencies(tenantId, newHoseString)).First();
        }

        /// <summary>
        /// Gets all hoseStrings.
        /// </summary>
        /// <param name="tenantId">The id of the tenant.</param>
        /// <returns>
        /// An collection of all the hoseStrings
        /// </returns>
        public async Task<IHoseString[]> GetAll(string tenantId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            // The read spans all tenants and keeps hose strings whose TenantId is one of the ids
            // returned for tenantId's hierarchy. A tenant therefore sees the hose strings of every
            // id in that list, not only its own.
            string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);
            HoseString[] hoseStrings = await Repository.Find(Tenant.Any, x => hierarchyBranchIds.Contains(x.TenantId));

            return await ResolveDependencies(tenantId, hoseStrings);
        }

        /// <summary>
        /// Gets the hoseString that has the asset id in its list.
        /// </summary>
        /// <param name="tenantId">The id of the tenant.</param>
        /// <param name="assetId">The id of the asset.</param>
        /// <returns>
        /// The hoseString that has the asset in its list, null if not
        /// </returns>
        public async Task<IHoseString> GetByAssetId(string tenantId, string assetId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            // Loads every hose string of the tenant and filters in memory. Hose strings with a
            // null asset list are skipped.
            HoseString[] hoseStrings = (await Repository.GetAll(tenantId)).Where(x => x.AssetIds != null && x.AssetIds.Contains(assetId)).ToArray();

            // An asset may sit in at most one hose string, so two matches raise an error rather
            // than picking one.
            if (hoseStrings.Length > 1) throw new TESSALinkException("The hose was found in more than one hose string.");
            if (hoseStrings.Length == 0) return null;

            return (await ResolveDependencies(tenantId, hoseStrings)).FirstOrDefault();
        }


        /// <summary>
        /// Gets the hoseString for the specified hoseString id.
        /// </summary>
        /// <param name="tenantId">The id of the tenant.</param>
        /// <param name="id">The hoseString id.</param>
        /// <returns>
        /// The hoseString with the specified id
        /// </returns>
        public async Task<IHoseString> GetById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            // Looks the record up across all tenants, then hides it unless its tenant is in the
            // caller's hierarchy. A record with a null TenantId, or any record when tenantId is
            // null, stays visible. Example: hierarchy [T1,T2] and record TenantId T3 leads to
            // not-found.
            HoseString hoseString = await Repository.FindById(Tenant.Any, id);

            if (hoseString != null && tenantId != null)
            {
                string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);
                if (hoseString.TenantId != null && !hierarchyBranchIds.Any(y => y == hoseString.TenantId)) hoseString = null;
            }

            // A missing record and one outside the hierarchy give the same not-found error, so
            // callers cannot tell the two apart.
            if (hoseString == null) throw new TESSALinkNotFoundException($"Hose String with id '{id}' was not found.");

            return (await ResolveDependencies(tenantId, hoseString)).First();
        }

        /// <summary>
        /// Gets the hoseStrings for the specified hoseString ids.
        /// </summary>
        /// <param name="tenantId">The id of the tenant.</param>
        /// <param name="ids">The hoseString ids.</param>
        /// <param name="resolveDependences">if set to <c>true</c> resolve dependences.</param>
        /// <returns>
        /// A collection of hoseStrings matching the specified ids
        /// </returns>
        public async Task<IHoseString[]> GetByIds(string tenantId, string[] ids, bool resolveDependences = true)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            // Ids with no record are simply absent from the result; no error is raised. The
            // visibility filter below keeps records with a null TenantId and drops other tenants
            // outside the hierarchy.
            HoseString[] hoseStrings = await Repository.FindByIds<HoseString>(Tenant.Any, ids);

            if (tenantId != null)
            {
                string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);
                hoseStrings = hoseStrings.Where(x => x.TenantId == null || hierarchyBranchIds.Any(y => y == x.TenantId)).ToArray();
            }

            // With resolveDependences false, the raw entities come back without tenant names,
            // locations or asset objects.
            return resolveDependences ? await ResolveDependencies(tenantId, hoseStrings) : hoseStrings;
        }


        /// <summary>
        /// Gets the hoseString or creates a new one if it does not exist for the specified LocationId.
        /// </summary>
        /// <param name="tenantId">The id of the tenant.</param>
        /// <param name="locationId">The locationId</param>
        /// <returns>
        /// The hoseString with the specified locationId
        /// </returns>
        public async Task<IHoseString> GetOrCreateByLocationId(string tenantId, string locationId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");


            // Unlike GetAll, this lookup is limited to tenantId itself, so a hose string at this
            // location under another tenant in the hierarchy is not found.
            HoseString[] existingHoseStrings = await Repository.Find(tenantId, x => x.LocationId == locationId);

            if (existingHoseStrings.Length == 0)
            {
                // Creation goes through CreateNew, which repeats the access and
                // location-uniqueness checks and already resolves dependencies. The second
                // ResolveDependencies call therefore works on an entity that is already filled in.
                IHoseString newHoseString = await CreateNew(tenantId, HoseString.CreateNew(tenantId, locationId, null, null));
                return (await ResolveDependencies(tenantId, newHoseString)).First();
            }
            else if (existingHoseStrings.Length > 1)
                throw new TESSALinkException($"The location was found in more than one hose string.");

            return (await ResolveDependencies(tenantId, existingHoseStrings)).First();
        }

        /// <summary>
        /// Returns the tenant's location named Staging, or creates it when the location service
        /// reports none by throwing TESSALinkNotFoundException. When several locations carry that
        /// name, the first one returned is used.
        /// </summary>
        public async Task<ILocation> GetOrCreateStagingConnection(string tenantId)
        {
            ILocation stagingLocation;
            try
            {
                ILocation[] stagingLocations = await _locationDomainService.GetByName(tenantId, "Staging");
                stagingLocation = stagingLocations.First();
            }
            catch (TESSALinkNotFoundException)
            {
                stagingLocation = await _locationDomainService.CreateNew(tenantId, Location.CreateNew(tenantId, "Staging"));
            }
            return stagingLocation;
        }

        /// <summary>
        /// Moves the given assets to the Staging location with status Staged, records a
        /// Disconnection form for each and drops their ids from the hose string.
        /// </summary>
        public async Task<IHoseString> RemoveAssetsFromHoseString(string tenantId, string hoseStringId, string[] assetIds)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            HoseString hoseString = await Repository.FindById(tenantId, hoseStringId);
            IAsset[] assets = await _assetDomainService.GetByIds(tenantId, assetIds, true, false, false);

            // When the hose string holds no assets, nothing is edited or recorded and the
            // unchanged hose string comes back resolved.
            if (hoseString.AssetIds != null && hoseString.AssetIds.Any())
            {
                // Staging is looked up, or created, only once assets are known to be attached, so
                // an empty hose string never creates a Staging location.
                ILocation stagingLocation = await GetOrCreateStagingConnection(tenantId);
                BasicAssetProperties assetProperties = new BasicAssetProperties
                {
                    Status = new AssetStatus
                    {
                        Status = AssetStatusType.Staged,
                        UpdatedBy = CurrentUser.Name,
                        Date = DateTime.UtcNow
                    },
                    LocationId = (stagingLocation as DomainEntity).Id,
                    OwnerId = (stagingLocation as Location).TenantId
                };

                // Every fetched asset is edited, whether or not its id was in this hose string's
                // list.
                await _assetDomainService.EditProperties(tenantId, assetProperties, assets.Select(x => (x as Asset).Id).ToArray());
                await CreateActionForm(tenantId, "Disconnection", assets, hoseString);
                // Removal compares against the ids of the assets the service returned, so an id in
                // assetIds that it did not return stays attached. Example: list [A,B,C] with
                // fetched assets [B] leaves [A,C].
                hoseString.SetAssetIds(hoseString.AssetIds.Where(x => !assets.Select(a => (a as Asset).Id).Contains(x)).ToArray());
                return await Update(tenantId, hoseStringId, hoseString);
            }

            return (await ResolveDependencies(tenantId, hoseString)).First();
        }

        public async Task RemoveById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            await Repository.Remove(tenantId, id);
        }

        /// <summary>
        /// The recursive flag goes both to the access check and to GetBranches, so it widens the
        /// set of tenants searched as well as the access rule.
        /// </summary>
        public async Task<IHoseString[]> Search(string tenantId, Ignite.Search.ISearchCriteria<HoseString> searchCriteria, bool recursive = false)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            string[] branches = (await _tenantDomainService.GetBranches(tenantId, recursive)).Select(x => (x as DomainEntity).Id).ToArray();
            // Limits results to hose strings whose tenantId field is one of the branch ids. The
            // expression builder then combines this with the caller's own criteria.
            Ignite.Search.SearchCriteriaItem<HoseString> tenantCriteriaItem = Ignite.Search.SearchCriteriaItem<HoseString>.CreateNew("tenantId", Ignite.Search.SearchCriteriaOperation.In, branches);

            System.Linq.Expressions.Expression<Func<HoseString, bool>> criteriaExpression = new Ignite.Search.SearchCriteriaExpressionBuilder<HoseString>()
                .AddSearchCriteriaItem(tenantCriteriaItem)
                .AddSearchCriteria(searchCriteria)
                .Build();

            // The query runs with Tenant.Any because the tenant limit now lives inside the
            // expression. Page size and number come from the caller's criteria.
            HoseString[] hoseStrings = await this.Repository.Find(Tenant.Any, criteriaExpression, searchCriteria.PageSize, searchCriteria.PageNumber);
            return await ResolveDependencies(tenantId, hoseStrings);
        }

        /// <summary>
        /// Opens a new operation timed now, marks the attached assets Active at the hose string's
        /// location and records a Start form for each.
        /// </summary>
        public async Task<IHoseString> Start(string tenantId, string hoseStringId)
        {
            HoseString existingHoseString = await Repository.FindById(tenantId, hoseStringId);
            // Only the Started status blocks a start. Any other status lets a new operation be
            // appended.
            if (existingHoseString.CurrentOperationStatus == HoseStringOperationStatus.Started)
                throw new TESSALinkException("The Hose String is already started");

            List<HoseStringOperation> operations = existingHoseString.Operations?.ToList() ?? new List<HoseStringOperation>();
            operations.Add(new HoseStringOperation
            {
                StartTime = DateTime.UtcNow,
                StartedBy = CurrentUser.Name
            });
            // Sorting by StartTime keeps the newest operation last, which Stop relies on when it
            // picks the operation to close.
            existingHoseString.SetOperations(operations.OrderBy(x => x.StartTime).ToArray());
            IAsset[] assets = await _assetDomainService.GetByIds(tenantId, existingHoseString.AssetIds, true, false, false);
            // The assets are attached to the entity before saving so that Update stores them with
            // the new operation.
            existingHoseString.SetAssets(assets);
            // The hose string is saved before the asset edits and forms, so if those later steps
            // fail, the new operation is already stored.
            IHoseString updatedHose = await Update(tenantId, hoseStringId, existingHoseString);
            if (existingHoseString.AssetIds != null && existingHoseString.AssetIds.Any())
            {
                // The location comes from the saved hose string and is read across all tenants.
                // Its TenantId becomes the assets' owner.
                Location hoseStringLocation = await _locationDomainService.GetById(Tenant.Any, updatedHose.LocationId) as Location;
                BasicAssetProperties assetProperties = new BasicAssetProperties
                {
                    Status = new AssetStatus
                    {
                        Status = AssetStatusType.Active,
                        UpdatedBy = CurrentUser.Name,
                        Date = DateTime.UtcNow
                    },
                    LocationId = hoseStringLocation.Id,
                    OwnerId = hoseStringLocation.TenantId
                };
                await _assetDomainService.EditProperties(tenantId, assetProperties, assets.Select(x => (x as Asset).Id).ToArray());
                await CreateActionForm(tenantId, "Start", assets, existingHoseString);
            }
            return (await ResolveDependencies(tenantId, updatedHose)).First();
        }

        /// <summary>
        /// Closes the latest operation at the current time, marks the attached assets Staged at the
        /// hose string's own location, not at Staging, and records a Stop form for each.
        /// </summary>
        public async Task<IHoseString> Stop(string tenantId, string hoseStringId)
        {
            HoseString existingHoseString = await Repository.FindById(tenantId, hoseStringId);

            if (existingHoseString.Operations == null || !existingHoseString.Operations.Any())
                throw new TESSALinkException("The Hose String was never started.");

            // Sorting guarantees that the last element is the operation started most recently.
            // Example: starts at 08:00 (stopped 09:00) and at 10:00 (open) mean the 10:00
            // operation gets StopTime now.
            HoseStringOperation[] operations = existingHoseString.Operations.OrderBy(x => x.StartTime).ToArray();

            // Only the latest operation is checked and closed; earlier operations are never
            // touched.
            if (operations.Last().StopTime.HasValue)
                throw new TESSALinkException("The Hose String is already stopped.");

            // The operation objects in the sorted array are changed in place, and the array is
            // then written back through SetOperations.
            operations[operations.Length - 1].StopTime = DateTime.UtcNow;
            operations[operations.Length - 1].StoppedBy = CurrentUser.Name;
            existingHoseString.SetOperations(operations);
            // Assets are fetched and attached before saving, mirroring Start, so the stored entity
            // carries them.
            IAsset[] assets = await _assetDomainService.GetByIds(tenantId, existingHoseString.AssetIds, true, false, false);
            existingHoseString.SetAssets(assets);
            IHoseString updatedHose = await Update(tenantId, hoseStringId, existingHoseString);
            if (existingHoseString.AssetIds != null && existingHoseString.AssetIds.Any())
            {
                // The location is read from the updated hose string across all tenants, and its
                // TenantId becomes the assets' owner.
                Location hoseStringLocation = await _locationDomainService.GetById(Tenant.Any, updatedHose.LocationId) as Location;
                BasicAssetProperties assetProperties = new BasicAssetProperties
                {
                    Status = new AssetStatus
                    {
                        Status = AssetStatusType.Staged,
                        UpdatedBy = CurrentUser.Name,
                        Date = DateTime.UtcNow
                    },
                    LocationId = hoseStringLocation.Id,
                    OwnerId = hoseStringLocation.TenantId
                };
                await _assetDomainService.EditProperties(tenantId, assetProperties, assets.Select(x => (x as Asset).Id).ToArray());
                // A Stop form is recorded only when assets are attached, since CreateActionForm
                // rejects an empty list.
                await CreateActionForm(tenantId, "Stop", assets, existingHoseString);
            }
            return (await ResolveDependencies(tenantId, updatedHose)).First();
        }

        /// <summary>
        /// Every path in this class that saves a hose string goes through here, so the access and
        /// duplicate-location checks always apply.
        /// </summary>
        public async Task<IHoseString> Update(string tenantId, string id, IHoseString hoseString)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
                throw new TESSALinkException("You do not have access to this tenant's data.");

            // Rejects the change when CheckForDuplicates reports a hose string at the same
            // location for this id. The message shows the incoming Location name, which may be
            // blank.
            if (await Repository.CheckForDuplicates(tenantId, id, (x => x.LocationId == hoseString.LocationId)))
                throw new TESSALinkException($"Hose string {hoseString.Location?.Name} already exists.");

            HoseString existinghoseString = await Repository.FindById(tenantId, id);

            // The incoming value is cast to HoseString, so any other IHoseString implementation
            // throws InvalidCastException. The merged entity returned by Update is what gets
            // saved.
            existinghoseString = existinghoseString.Update(tenantId, (HoseString)hoseString);

            await Repository.Update(tenantId, id, existinghoseString);

            // The result is resolved from the merged entity, so tenant and location names reflect
            // what was stored.
            return (await ResolveDependencies(tenantId, existinghoseString)).First();
        }


        /// <summary>
        /// Creates a completed action form for each of the assets, creating the action form template, form type and tag when missing.
        /// </summary>
        /// <param name="tenantId">The id of the tenant.</param>
        /// <param name="actionType">The action that was performed.</param>
        /// <param name="assets">The assets the action was performed on.</param>
        /// <param name="hoseString">The hoseString the action was performed on.</param>
        /// <returns></returns>
        private async Task CreateActionForm(string tenantId, string actionType, IAsset[] assets, IHoseString hoseString)
        {
            // Stays null until an existing template is found or a new one is created in the catch
            // block.
            FormTemplate formTemplate = null;

            // Callers must pass a hose string, an action name and at least one asset. Anything
            // else throws ArgumentException before any lookup or creation.
            if (assets == null || !assets.Any() || string.IsNullOrEmpty(actionType) || hoseString == null)
                throw new ArgumentException();

            // These options serve both as the template's drop-down choices and as the values the
            // Type field is matched against.
            string[] fieldTypeDefaultValues = new string[]
            {
                "Connection",
                "Disconnection",
                "Start",
                "Stop"
            };

            try
            {
                // The template is looked up by name in the tenant. The form type, tag and template
                // are created only when this lookup throws TESSALinkNotFoundException.
                formTemplate = (await _formTemplateDomainService.GetByName(tenantId, "Hose STS Timer Action")).FirstOrDefault() as FormTemplate;
            }
            catch (TESSALinkNotFoundException)
            {

                FormType formType;

                try
                {
                    // A form type with the same name is reused when present, so a re-created
                    // template attaches to the existing type.
                    formType = (await _formTypeDomainService.GetByName(tenantId, "Hose STS Timer Action")).FirstOrDefault() as FormType;
                }
                catch (TESSALinkNotFoundException)
                {
                    // The same text is passed three times to FormType.CreateNew.
                    formType = await _formTypeDomainService.CreateNew(tenantId, FormType.CreateNew(tenantId, "Hose STS Timer Action", "Hose STS Timer Action", "Hose STS Timer Action")) as FormType;
                }

                //Get or create the "Hose STS Timer" tag.
                ITag tag = (await _tagDomainService.GetByName("Hose STS Timer")).FirstOrDefault();
                // The tag lookup takes no tenant and signals absence with an empty result rather
                // than an exception, so a null check is used here instead of a catch.
                if (tag == null)
                {
                    tag = await _tagDomainService.CreateNew(Tag.CreateNew("Hose STS Timer")) as Tag;
                }


                // The template has one Action section with a required Type drop-down and a
                // required Hose String text field. The forms built below repeat exactly this
                // shape. The template is linked to the form type and tagged with the tag's name.
                formTemplate = await _formTemplateDomainService.CreateNew(tenantId, FormTemplate.CreateNew(tenantId, new[]
                {
                    new FormTemplateSection
                    {
                        Name = "Action",
                        FormTemplateFields = new[]
                        {
                            new FormTemplateField
                            {
                                DisplayText = "Type",
                                Name = "Type",
                                DefaultValues = fieldTypeDefaultValues,
                                Type = FormFieldType.DropDown,
                                IsRequired = true
                            },
                            new FormTemplateField
                            {
                                DisplayText = "Hose String",
                                Name = "Hose String",
                                Type = FormFieldType.Text,
                                IsRequired = true
                            }
                        }
                    }
                },
                formType.Id,
                false,
                false,
                false,
                false,
                "Hose STS Timer Action",
                new string[] { tag.Name },
                "Hose STS Timer Action",
                null, false, false)) as FormTemplate;
            }

            // The hose string's display name is its location's name. It is read once across all
            // tenants and shared by every form.
            string hoseStringName = (await _locationDomainService.GetById(Tenant.Any, hoseString.LocationId)).Name;
            foreach (IAsset asset in assets)
            {
                // One completed form is created per asset. It carries a copy of the asset's
                // identifying fields and points at the template and its form type.
                await _formDomainService.CreateNew(tenantId, Form.CreateNew(tenantId,
                    assetInfo: new FormAsset
                    {
                        Barcode = asset.Barcode,
                        Description = asset.Description,
                        Id = (asset as Asset).Id,
                        Location = asset.Location,
                        Number = asset.Number,
                        Owner = asset.Owner,
                        ParentLocation = asset.ParentLocation,
                        SerialNumber = asset.SerialNumber,
                        Tags = asset.Tags
                    },
                    formSections: new FormSection[]
                    {
                        new FormSection
                        {
                            Name = "Action",
                            FormFields = new FormField[]
                            {
                                new FormField
                                {
                                    // Type takes the option that equals actionType, ignoring case
                                    // and surrounding spaces; for example " stop" gives "Stop",
                                    // and an action not in the list gives null. Each field gets a
                                    // new GUID id.
                                    DisplayText = "Type",
                                    Name = "Type",
                                    DefaultValues = fieldTypeDefaultValues,
                                    Type = FormFieldType.DropDown,
                                    IsRequired = true,
                                    Value = fieldTypeDefaultValues.FirstOrDefault(x => x.Trim().ToLower() == actionType.Trim().ToLower()),
                                    Id = Guid.NewGuid().ToString()
                                },
                                new FormField
                                {
                                    DisplayText = "Hose String",
                                    Name = "Hose String",
                                    Type = FormFieldType.Text,
                                    IsRequired = true,
                                    Value = hoseStringName,
                                    Id = Guid.NewGuid().ToString()
                                }
                            }
                        }

                    },
                    formStatus: FormStatus.Completed,
                    formTemplateId: formTemplate.Id,
                    formTypeId: formTemplate.FormTypeId,
                    createdBy: _currentUser.Name,
                    title: "Hose STS Timer Action"
                    ));
            }
        }

        /// <summary>
        /// Loads tenants, assets and locations for all the given hose strings in three batched
        /// calls, then joins them back onto the entities.
        /// </summary>
        private async Task<IHoseString[]> ResolveDependencies(string tenantId, params IHoseString[] hoseStrings)
        {
            // Duplicate tenant ids are removed, so many hose strings under one tenant cost a
            // single lookup entry.
            ITenant[] tenants = await _tenantDomainService.GetByIds(hoseStrings.Select(n => (n as HoseString).TenantId).Distinct().ToArray());

            // Assets are read across all tenants from the union of every hose string's ids; hose
            // strings with a null list add nothing.
            IAsset[] assets = await _assetDomainService.GetByIds(Tenant.Any, hoseStrings.Where(x => x.AssetIds != null).SelectMany(n => n.AssetIds).Distinct().ToArray(), true, false, false);

            // The joins below are inner joins: a hose string whose tenant or location is not
            // returned drops out of the result. The values returned by SetTenantName and
            // SetLocation become the new elements, in the input order.
            ILocation[] locations = await _locationDomainService.GetByIds(Tenant.Any, hoseStrings.Select(n => (n as HoseString).LocationId).Distinct().ToArray(), true);

            //Resolve the tenant names
            hoseStrings = hoseStrings.Join(tenants, hoseString => (hoseString as HoseString).TenantId, tenant => (tenant as DomainEntity).Id, (hoseString, tenant) => ((hoseString as DomainEntity).SetTenantName(tenant.CorporateContact.Name) as HoseString)).ToArray();

            //Resolve the location names
            hoseStrings = hoseStrings.Join(locations, hoseString => hoseString.LocationId, location => (location as DomainEntity).Id, (hoseString, location) => (hoseString as HoseString).SetLocation(IdNameValueObject.CreateNew((location as DomainEntity).Id, location.Name))).ToArray();

            // Assets are attached only to hose strings with a non-empty id list. The others are
            // left without a SetAssets call.
            foreach (IHoseString hoseString in hoseStrings)
            {
                if (hoseString.AssetIds != null && hoseString.AssetIds.Any())
                {
                    // Only assets the service returned are attached; ids with no matching asset
                    // are silently left out.
                    IAsset[] hoseStringAssets = assets.Where(x => hoseString.AssetIds.Contains((x as Asset).Id)).ToArray();
                    (hoseString as HoseString).SetAssets(hoseStringAssets);
                }
            }

            // The array may be shorter than the input when a tenant or location failed to join, so
            // callers using First depend on both resolving.
            return hoseStrings;
        }
    }
}
