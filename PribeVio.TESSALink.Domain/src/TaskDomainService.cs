using PribeVio.Ignite;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AssetLists;
using PribeVio.TESSALink.Model.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// Task domain service to manage the functionality of tasks.
    /// </summary>
    public class TaskDomainService : IDomainService, ITaskDomainService
    {
        /// <summary>
        /// Gets or sets the applicationContext.
        /// </summary>
        private readonly IApplicationContext _applicationContext;

        /// <summary>
        /// Gets or sets the asset domain service reference.
        /// </summary>
        private readonly IAssetDomainService _assetDomainService;

        /// <summary>
        /// Gets or sets the asset list domain service reference.
        /// </summary>
        private readonly IAssetListDomainService _assetListDomainService;

        /// <summary>
        /// Gets or sets the form domain service reference.
        /// </summary>
        private readonly IFormDomainService _formDomainService;

        /// <summary>
        /// Gets or sets the workflow domain service reference.
        /// </summary>
        private readonly IWorkflowDomainService _workflowDomainService;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskDomainService" /> class.
        /// </summary>
        /// <param name="applicationContext">The application context, through which service injection can be done if needed.</param>
        /// <param name="assetDomainService">The asset domain service.</param>
        /// <param name="assetListDomainService">The asset list domain service.</param>
        /// <param name="formDomainService">The form domain service.</param>
        /// <param name="workflowDomainService">The workflow domain service.</param>
        /// <exception cref="TESSALinkException">
        /// Throws if a required parameter is missing.
        /// </exception>
        public TaskDomainService(IApplicationContext applicationContext, IAssetDomainService assetDomainService, IAssetListDomainService assetListDomainService, IFormDomainService formDomainService, IWorkflowDomainService workflowDomainService)
        {
            // validate parameteres
            _applicationContext = applicationContext ?? throw new TESSALinkException(nameof(applicationContext));
            _assetDomainService = assetDomainService ?? throw new TESSALinkException(nameof(assetDomainService));
            _assetListDomainService = assetListDomainService ?? throw new TESSALinkException(nameof(assetListDomainService));
            _formDomainService = formDomainService ?? throw new TESSALinkException(nameof(formDomainService));
            _workflowDomainService = workflowDomainService ?? throw new TESSALinkException(nameof(workflowDomainService));
        }

        /// <summary>
        /// Get All tasks.
        /// </summary>
        /// <param name="tenantId">Tenant identifier.</param>
        /// <returns>Asset Tasks.</returns>
        public async Task<AssetTask[]> GetAllTasks(string tenantId)
        {
            List<AssetTask> tasks = new List<AssetTask>();
            IEnumerable<IAsset> assets;

            IAssetList[] assetLists = await _assetListDomainService.GetAll(tenantId);
            List<string> assetIds = new List<string>();
            assetLists.ToList().ForEach(n =>
            {
                // An asset id shared by several lists is added more than once.
                assetIds.AddRange(n.AssetIds);
            });

            // Assets for every list are fetched in one call and filtered to those with at least
            // one schedule, so lists with no scheduled assets yield no task.
            assets = (await _assetDomainService.GetByIds(tenantId, assetIds.ToArray(), false, false, false)).Where(n => n.Schedules.Count() > 0);

            // Each element of assetLists is cast to AssetList by the foreach, so an IAssetList of
            // another type throws InvalidCastException here.
            foreach (AssetList assetList in assetLists)
            {
                // An asset that belongs to several lists is counted in each list's task.
                IAsset[] assetsInList = assets.Where(n => assetList.AssetIds.Contains(n.Id)).ToArray();
                if (assetsInList.Count() > 0)
                {
                    AssetTask task = GetTasks(tenantId, assetsInList.ToArray());
                    task.AssetList = IdNameValueObject.CreateNew(assetList.Id, assetList.Name);
                    // True only when the list's AssignedTo matches the current user's name
                    // exactly, using ordinal, case-sensitive string equality.
                    task.MyselfOnly = assetList.AssignedTo == _applicationContext.CurrentUser.Name;
                    tasks.Add(task);
                }
            }

            // Clears the local reference once all lists have been summarised.
            assets = null;

            return tasks.ToArray();
        }

        /// <summary>
        /// Get Tasks by Asset List.
        /// </summary>
        /// <param name="tenantId">Tenant identifier.</param>
        /// <param name="assetListId">Asset List identifier.</param>
        /// <returns>Asset Tasks.</returns>
        public async Task<AssetTask[]> GetTasksByAssetList(string tenantId, string assetListId = null)
        {
            List<AssetTask> tasks = new List<AssetTask>();
            IAssetList[] assetLists = null;
            // A null or empty id selects every list of the tenant; otherwise only the single list
            // is summarised.
            if (string.IsNullOrEmpty(assetListId))
            {
                assetLists = await _assetListDomainService.GetAll(tenantId);
            }
            else
            {
                // The result is cast to AssetList, so a value of another IAssetList type throws
                // InvalidCastException.
                AssetList assetList = (AssetList)await _assetListDomainService.GetById(tenantId, assetListId);
                assetLists = new AssetList[] { assetList };
            }

            foreach (AssetList assetList in assetLists)
            {
                // Unlike GetAllTasks, this fetches assets once per list and leaves MyselfOnly at
                // its default.
                IAsset[] assets = (await _assetDomainService.GetByIds(tenantId, assetList.AssetIds)).Where(n => n.Schedules.Count() > 0).ToArray();
                if (assets.Count() > 0)
                {
                    AssetTask task = GetTasks(tenantId, assets.ToArray());
                    task.AssetList = IdNameValueObject.CreateNew(assetList.Id, assetList.Name);
                    tasks.Add(task);
                }
            }

            return tasks.ToArray();
        }

        /// <summary>
        /// Get All tasks by Owner and/or Location.
        /// </summary>
        /// <param name="tenantId">Tenant identifier.</param>
        /// <param name="ownerId">Owner identifier.</param>
        /// <param name="locationId">Location identifier.</param>
        /// <returns>Asset Tasks.</returns>
        public async Task<AssetTask[]> GetTasksByOwner(string tenantId, string ownerId = null, string locationId = null)
        {
            List<AssetTask> tasks = new List<AssetTask>();
            AssetSchedule[] emptyArray = new AssetSchedule[0];
            // Without an owner, assets are grouped by owner, giving one task per distinct OwnerId.
            if (string.IsNullOrEmpty(ownerId)) // get all the assets across all owners
            {
                IAsset[] assets = await _assetDomainService.Search(tenantId, n => (n.TenantId == tenantId || n.OwnerId == n.OwnerId) && n.Schedules != emptyArray, true);
                // A null OwnerId forms its own group like any other value.
                string[] ownerIds = assets.Select(n => n.OwnerId).Distinct().ToArray();
                foreach (string _ownerId in ownerIds)
                {
                    IEnumerable<IAsset> assetsInOwner = assets.Where(n => n.OwnerId == _ownerId);
                    if (assetsInOwner.Count() > 0)
                    {
                        AssetTask task = GetTasks(tenantId, assetsInOwner.ToArray());
                        // Owner is taken from the first asset in the group, which shares its
                        // OwnerId with the rest.
                        task.Owner = assetsInOwner.First().Owner;
                        tasks.Add(task);
                    }
                }
            }
            else // get all the assets across all locations
            {
                // Whitespace counts as no location here, while the owner check above treats
                // whitespace as a given id.
                if (string.IsNullOrWhiteSpace(locationId))
                {
                    IAsset[] assets = await _assetDomainService.Search(tenantId, n => (n.TenantId == tenantId || n.OwnerId == n.OwnerId) && n.OwnerId == ownerId && n.Schedules != emptyArray, true);
                    // With an owner but no location, assets are grouped by location, giving one
                    // task per distinct LocationId.
                    string[] locationIds = assets.Select(n => n.LocationId).Distinct().ToArray();
                    foreach (string _location in locationIds)
                    {
                        IEnumerable<IAsset> assetsInLocation = assets.Where(n => n.LocationId == _location);
                        if (assetsInLocation.Count() > 0)
                        {
                            AssetTask task = GetTasks(tenantId, assetsInLocation.ToArray());
                            task.Owner = assetsInLocation.First().Owner;
                            task.Location = assetsInLocation.First().Location;
                            tasks.Add(task);
                        }
                    }
                }
                else // get all the assets in a single location
                {
                    IAsset[] assets = await _assetDomainService.Search(tenantId, n => (n.TenantId == tenantId || n.OwnerId == n.OwnerId) && n.OwnerId == ownerId && n.LocationId == locationId && n.Schedules != emptyArray, true);
                    // An empty search result yields an empty array rather than a task with zero
                    // counts.
                    if (assets.Count() > 0)
                    {
                        AssetTask task = GetTasks(tenantId, assets);
                        task.Owner = assets.First().Owner;
                        task.Location = assets.First().Location;
                        tasks.Add(task);
                    }
                }
            }

            return tasks.ToArray();
        }

        /// <summary>
        /// Get the Tasks.
        /// </summary>
        /// <param name="tenantId">Tenant identifier.</param>
        /// <param name="assets">Array of assets.</param>
        /// <returns>Tasks.</returns>
        private AssetTask GetTasks(string tenantId, IAsset[] assets)
        {
            AssetTask task = new AssetTask();

            List<AssetSchedule> schedules = new List<AssetSchedule>();
            assets.ToList().ForEach(n =>
            {
                schedules.AddRange(n.Schedules.ToList());
            });

            // With no schedules at all the task is returned with every count, id list and date
            // left at its default.
            if (schedules.Count > 0)
            {
                // Each asset is counted once by its worst status: OverDue beats Due, and Due beats
                // current, so an asset with one OverDue and one Due schedule adds 1 to the overdue
                // count and 0 to the due count.
                task.AssetsOverDueCount = assets.Where(n => n.Schedules.Any(x => x.DueStatus == DueStatus.Overdue)).Count();
                task.AssetsDueCount = assets.Where(n => n.Schedules.Any(x => x.DueStatus == DueStatus.Due) && !(n.Schedules.Any(x => x.DueStatus == DueStatus.Overdue))).Count();
                // An asset counts as current only if it has at least one schedule with status NA
                // and none that are Due or OverDue, so an asset with schedules of other statuses
                // falls into none of the three counts.
                task.AssetsCurrentCount = assets.Where(n => { if (n.Schedules.Any(x => x.DueStatus == DueStatus.Current)) return (!n.Schedules.Any(x => x.DueStatus == DueStatus.Due) && !(n.Schedules.Any(x => x.DueStatus == DueStatus.Overdue))); return false; }).Count();
                task.AssetIds = assets.Where(n => n.Schedules.Any()).Select(n => n.Id).ToArray();
                // Takes the earliest date among Due schedules across all assets in the group; with
                // Due dates of 3 May and 10 May the result is 3 May. NextDueDate keeps its
                // default when no schedule is Due.
                AssetSchedule schedule = schedules.Where(n => n.DueStatus == DueStatus.Due).OrderBy(n => n.DueDate).FirstOrDefault();
                if (schedule != null)
                {
                    task.NextDueDate = schedule.DueDate;
                }

                // Takes the earliest date among OverDue schedules, the one that has been overdue
                // longest; with 1 April and 15 April the result is 1 April. OldestDueDate keeps
                // its default when none is OverDue.
                schedule = schedules.Where(n => n.DueStatus == DueStatus.Overdue).OrderBy(n => n.DueDate).FirstOrDefault();
                if (schedule != null)
                {
                    task.OldestDueDate = schedule.DueDate;
                }
            }

            return task;
        }
    }
}
