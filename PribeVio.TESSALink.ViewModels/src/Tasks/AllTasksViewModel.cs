/*
 * Drives a task overview screen where the user picks a filter mode (asset lists or owner), a value
 * for that mode and an optional sort, and sees the matching asset tasks. Load fills the option
 * arrays and the asset lists, then attaches the handler that turns each OnFilterSelected raise
 * into an async LoadTasks call. All the selection setters share that one event: changing the mode
 * clears owner and location and toggles the filter panels, and changing the owner reloads its
 * locations. LoadTasks queries the task domain service for the chosen mode and replaces AssetTasks
 * with a new collection, ordered by name and then by the chosen sort.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Tasks;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.ViewModels.MainContents;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ILoadingService = PribeVio.TESSALink.ViewModels.Services.ILoadingService;
using ITranslationService = PribeVio.TESSALink.ViewModels.Services.Translations.ITranslationService;

namespace PribeVio.TESSALink.ViewModels.Tasks
{
    /// <summary>
    /// Reloads are driven only by OnFilterSelected, so any selection setter can start a LoadTasks
    /// run once Load has attached the handler.
    /// </summary>
    public class AllTasksViewModel : ViewModel, IAllTasksViewModel
    {
        #region Private Properties
        private readonly IAlertService _alertService;
        private readonly IAssetDomainService _assetDomainService;
        private readonly IAssetListDomainService _assetListDomainService;
        private readonly ILoadingService _loadingService;
        private readonly ILocationDomainService _locationDomainService;
        private readonly ITaskDomainService _taskDomainService;
        private readonly ITenantDomainService _tenantDomainService;
        private readonly ITranslationService _translationService;
        private ObservableCollection<IdNameValueObject> _assetLists;
        /// <summary>
        /// Never edited item by item; LoadTasks assigns a new collection each time, so bindings see
        /// one property change per reload.
        /// </summary>
        private ObservableCollection<AssetTask> _assetTasks;
        /// <summary>
        /// Mirrors _selectedOwner != null and is updated at the end of the SelectedOwner setter.
        /// </summary>
        private bool _hasSelectedOwner;
        private ObservableCollection<IdNameValueObject> _locations;
        private IdNameValueObject _selectedAssetList;
        /// <summary>
        /// Holds a translated label from FilterOptions, one of the untranslated literals matched in
        /// the switches, or null for no filter mode.
        /// </summary>
        private string _selectedFilterOption;
        private IdNameValueObject _selectedLocation;
        private IdNameValueObject _selectedOwner;
        /// <summary>
        /// Matched against SortOptions by position, so its meaning depends on the order the array
        /// is built in Load.
        /// </summary>
        private string _selectedSortOption;
        /// <summary>
        /// The SelectedFilterOption setter always writes both panel flags together, so at most one
        /// of them is true.
        /// </summary>
        private bool _showAssetListFilter;
        private bool _showOwnerFilter;
        #endregion

        #region Events
        /// <summary>
        /// Both events start with an empty handler so they can be raised without a null check
        /// before any subscriber exists.
        /// </summary>
        public event Action<IAsset[]> AddAssetsToMyList = (e) => { };
        public event Action OnFilterSelected = () => { };
        #endregion

        #region Constructors

        public AllTasksViewModel(ICurrentUser currentUser,
                                 IAlertService alertService,
                                 IAssetDomainService assetDomainService,
                                 IAssetListDomainService assetListDomainService,
                                 ITenantDomainService tenantDomainService,
                                 ILocationDomainService locationDomainService,
                                 ITaskDomainService taskDomainService,
                                 ILoadingService loadingService,
                                 ITranslationService translationService)
            : base(currentUser)
        {
            // A null dependency throws TESSALinkException carrying the parameter name, so later
            // members use these fields without further checks.
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _assetDomainService = assetDomainService ?? throw new TESSALinkException(nameof(assetDomainService));
            _assetListDomainService = assetListDomainService ?? throw new TESSALinkException(nameof(assetListDomainService));
            _tenantDomainService = tenantDomainService ?? throw new TESSALinkException(nameof(tenantDomainService));
            _locationDomainService = locationDomainService ?? throw new TESSALinkException(nameof(locationDomainService));
            _taskDomainService = taskDomainService ?? throw new TESSALinkException(nameof(taskDomainService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));

            // The commands call the public On... methods directly, and those methods can also be
            // called without going through a command.
            AddTaskToListCommand = new RelayCommand<AssetTask>(OnAddTaskToList);
            ClearSelectedFilterOptionCommand = new RelayCommand(OnClearSelectedFilterOption);
            ClearSelectedOwnerCommand = new RelayCommand(OnClearSelectedOwner);
            ClearSelectedLocationCommand = new RelayCommand(OnClearSelectedLocation);
            ClearSelectedAssetListCommand = new RelayCommand(OnClearSelectedAssetList);
            ClearSelectedSortOptionCommand = new RelayCommand(OnClearSelectedSortOption);
        }
        #endregion

        #region Properties
        public RelayCommand<AssetTask> AddTaskToListCommand { get; protected set; }
        public ObservableCollection<IdNameValueObject> AssetLists
        {
            get => _assetLists;
            set => SetProperty(ref _assetLists, value);
        }

        public ObservableCollection<AssetTask> AssetTasks
        {
            get => _assetTasks;
            set => SetProperty(ref _assetTasks, value);
        }

        public RelayCommand ClearSelectedAssetListCommand { get; protected set; }
        public RelayCommand ClearSelectedFilterOptionCommand { get; protected set; }
        public RelayCommand ClearSelectedLocationCommand { get; protected set; }
        public RelayCommand ClearSelectedOwnerCommand { get; protected set; }
        public RelayCommand ClearSelectedSortOptionCommand { get; protected set; }
        public string[] FilterOptions { get; private set; }
        public bool HasSelectedOwner
        {
            get => _hasSelectedOwner;
            set => SetProperty(ref _hasSelectedOwner, value);
        }

        public ObservableCollection<IdNameValueObject> Locations
        {
            get => _locations;
            set => SetProperty(ref _locations, value);
        }

        /// <summary>
        /// Has no backing field or setter, so every read returns whatever
        /// MainContentsViewModel.AllTenants holds at that moment.
        /// </summary>
        public ObservableCollection<IdNameValueObject> Owners => MainContentsViewModel.AllTenants;
        public IdNameValueObject SelectedAssetList
        {
            get => _selectedAssetList;
            set
            {
                // The change test runs before SetProperty overwrites the field, so reassigning the
                // same list raises nothing.
                var onFilterSelected = _selectedAssetList != value;
                SetProperty(ref _selectedAssetList, value);
                if (onFilterSelected)
                {
                    OnFilterSelected();
                }
            }
        }

        public string SelectedFilterOption
        {
            get => _selectedFilterOption;
            set
            {
                // Only a real change does anything, so picking the same mode again neither clears
                // owner or location nor reloads.
                if (_selectedFilterOption != value)
                {
                    SetProperty(ref _selectedFilterOption, value);
                    // Owner and location are cleared for every new mode. Each setter raises
                    // OnFilterSelected itself if its value had been set, so one mode change can
                    // start several reloads before the final raise below.
                    SelectedLocation = null;
                    SelectedOwner = null;
                    switch (_selectedFilterOption)
                    {
                        // Each case accepts an untranslated key or, through the when guard, the
                        // translated label that FilterOptions holds. The guards call Translate
                        // every time the switch runs.
                        case "AssetList":
                        case var _ when _selectedFilterOption == _translationService.Translate("AssetLists"):
                            ShowOwnerFilter = false;
                            ShowAssetListFilter = true;
                            SelectedLocation = null;
                            SelectedOwner = null;
                            break;

                        case "Owner":
                        case var _ when _selectedFilterOption == _translationService.Translate("Owner"):
                            ShowAssetListFilter = false;
                            ShowOwnerFilter = true;
                            // Owner mode drops the asset list choice, and the owner was already
                            // cleared above, so the owner filter starts empty.
                            SelectedAssetList = null;
                            break;

                        // Null or unrecognized text hides both panels. With null, the reload
                        // raised below yields an empty list.
                        default:
                            ShowAssetListFilter = false;
                            ShowOwnerFilter = false;
                            SelectedAssetList = null;
                            break;
                    }

                    // Raised in every case so the new mode loads even when none of the cleared
                    // values had changed.
                    OnFilterSelected();
                }
            }
        }
        public IdNameValueObject SelectedLocation
        {
            get => _selectedLocation;
            set
            {
                var onFilterSelected = _selectedLocation != value;
                SetProperty(ref _selectedLocation, value);
                if (onFilterSelected)
                {
                    OnFilterSelected();
                }
            }
        }

        public IdNameValueObject SelectedOwner
        {
            get => _selectedOwner;
            set
            {
                var onFilterSelected = _selectedOwner != value;
                SetProperty(ref _selectedOwner, value);
                // Locations is cleared on every assignment, even one with the same owner. It is
                // refilled only for a changed, non-null owner, so after the owner is cleared it
                // stays null.
                Locations = null;
                if (onFilterSelected && _selectedOwner != null)
                {
                    // The old location belongs to the previous owner, so it is cleared before the
                    // new owner's list is fetched. This may raise a reload on its own.
                    SelectedLocation = null;
                    try
                    {
                        // .Result blocks the calling thread until the fetch ends and wraps
                        // failures in an AggregateException, which is why the catch reports the
                        // inner exception's message.
                        var locations = _locationDomainService.GetAll(_selectedOwner.Id).Result;
                        Locations = new ObservableCollection<IdNameValueObject>
                        (
                            locations.Select(x => IdNameValueObject.CreateNew(x.Id, x.Name)).OrderBy(x => x.Name).ToArray()
                        );
                    }
                    catch (Exception ex)
                    {
                        // No locations are offered for an owner whose locations could not be loaded.
                        Locations = new ObservableCollection<IdNameValueObject>();
                        // The alert task is discarded, so the setter carries on without waiting
                        // for the error dialog to close.
                        _ = _alertService.ShowError((ex.InnerException ?? ex).Message);
                    }
                    // Raised only for a changed, non-null owner. Clearing the owner raises nothing
                    // here, which is why OnClearSelectedOwner raises the event itself.
                    OnFilterSelected();
                }

                // Set last so it reflects the final owner even when the reload branch was skipped.
                HasSelectedOwner = _selectedOwner != null;
            }
        }

        public string SelectedSortOption
        {
            get => _selectedSortOption;
            set
            {
                var sortOptionChanged = _selectedSortOption != value;
                SetProperty(ref _selectedSortOption, value);
                // With no filter mode there is nothing to sort, so a sort change alone does not
                // reload. The value is still stored and applied by the next LoadTasks.
                if (_selectedFilterOption != null && sortOptionChanged)
                {
                    OnFilterSelected();
                }
            }
        }

        public bool ShowAssetListFilter
        {
            get => _showAssetListFilter;
            set => SetProperty(ref _showAssetListFilter, value);
        }
        public bool ShowOwnerFilter
        {
            get => _showOwnerFilter;
            set => SetProperty(ref _showOwnerFilter, value);
        }
        public string[] SortOptions { get; private set; }
        #endregion
        /// <summary>
        /// Fills the option lists, loads the user's tenant asset lists and only then subscribes the
        /// reload handler. Until Load succeeds, selection changes raise OnFilterSelected with only
        /// the empty default handler attached. A repeated call keeps a single subscription.
        /// </summary>
        public async void Load()
        {
            // These are translated labels, so a SelectedFilterOption chosen from this array
            // matches the when guards in both switches.
            FilterOptions = new[]
            {
                _translationService.Translate("AssetLists"),
                _translationService.Translate("Owner")
            };

            // Order matters: LoadTasks maps index 0 to NextDueDate, 1 to OldestDueDate, 2 to
            // AssetsDueCount and 3 to AssetsOverDueCount.
            SortOptions = new[]
            {
                _translationService.Translate("NextDueDate"),
                _translationService.Translate("OldestDueDate"),
                _translationService.Translate("QuantityDue"),
                _translationService.Translate("QuantityOverdue")
            };

            try
            {
                await _loadingService.ShowLoadingPopup();
                // Asset lists come only from the current user's tenant and are shown sorted by
                // name.
                var assetListEntities = await _assetListDomainService.GetAll(CurrentUser.TenantId);
                AssetLists = new ObservableCollection<IdNameValueObject>
                (
                    assetListEntities.Select(x => IdNameValueObject.CreateNew(x.Id!, x.Name)).OrderBy(x => x.Name).ToArray()
                );

                OnFilterSelected -= AllTasksViewModel_OnFilterSelected;
                OnFilterSelected += AllTasksViewModel_OnFilterSelected;

                await _loadingService.HideLoadingPopup();
            }
            catch
            {
                // Any failure, including one from ShowLoadingPopup, hides the popup and shows a
                // fixed translated message. The exception's own details are not shown.
                await _loadingService.HideLoadingPopup();
                await _alertService.ShowError(_translationService.Translate("InitialSyncNotCompletedPleaseSyncBeforeContinuing"));
            }
        }

        public async Task LoadTasks()
        {
            // With no filter mode nothing is queried and the list is emptied. HideLoadingPopup
            // runs on this path too, though the popup was not shown here.
            if (SelectedFilterOption == null)
            {
                AssetTasks = new ObservableCollection<AssetTask>();
                await _loadingService.HideLoadingPopup();
                return;
            }

            await _loadingService.ShowLoadingPopup();

            // Starts empty so that a mode matching no case yields an empty list rather than null.
            var assetTasks = Array.Empty<AssetTask>();
            switch (SelectedFilterOption)
            {
                case "Asset Lists":
                case var _ when SelectedFilterOption == _translationService.Translate("AssetLists"):
                    // With no list selected the id is string.Empty, and the domain service decides
                    // what that returns. Results are first ordered by asset list name.
                    assetTasks = (await _taskDomainService.GetTasksByAssetList(CurrentUser.TenantId, SelectedAssetList != null ? SelectedAssetList.Id : string.Empty)).OrderBy(x => x.AssetList.Name).ToArray();
                    break;

                case "Owner":
                case var _ when SelectedFilterOption == _translationService.Translate("Owner"):
                    // Picks one of three queries by how much is selected: owner and location,
                    // owner only, or neither. Each missing id is passed as string.Empty.
                    if (SelectedOwner != null)
                    {
                        if (SelectedLocation != null)
                        {
                            // Ordered by owner name, then by location name.
                            assetTasks = (await _taskDomainService.GetTasksByOwner(CurrentUser.TenantId, SelectedOwner.Id, SelectedLocation.Id)).OrderBy(x => x.Owner.Name).ThenBy(x => x.Location.Name).ToArray();
                        }
                        else
                        {
                            assetTasks = (await _taskDomainService.GetTasksByOwner(CurrentUser.TenantId, SelectedOwner.Id, string.Empty)).OrderBy(x => x.Owner.Name).ToArray();
                        }
                    }
                    else
                    {
                        assetTasks = (await _taskDomainService.GetTasksByOwner(CurrentUser.TenantId, string.Empty, string.Empty)).OrderBy(x => x.Owner.Name).ToArray();
                    }
                    break;
            }

            // The chosen sort replaces the name order from above. Enumerable.OrderBy is stable, so
            // tasks with equal keys keep their name order. Example: with QuantityDue, due counts
            // 3, 1, 3 come out as 1, 3, 3, and the two 3s stay in name order.
            if (SelectedSortOption != null)
            {
                // IndexOf returns -1 if SortOptions is null or lacks the text. Then no case
                // matches and the name order stays.
                switch (Array.IndexOf(SortOptions ?? new string[0], SelectedSortOption))
                {
                    case 0:
                        // Every sort is ascending, so the earliest date or the smallest count
                        // comes first.
                        assetTasks = assetTasks!.OrderBy(x => x.NextDueDate).ToArray();
                        break;

                    case 1:
                        assetTasks = assetTasks!.OrderBy(x => x.OldestDueDate).ToArray();
                        break;

                    case 2:
                        assetTasks = assetTasks!.OrderBy(x => x.AssetsDueCount).ToArray();
                        break;

                    case 3:
                        assetTasks = assetTasks!.OrderBy(x => x.AssetsOverDueCount).ToArray();
                        break;
                }
            }

            // A new collection replaces the old one, so the view gets a single property change.
            AssetTasks = new ObservableCollection<AssetTask>(assetTasks);
            // If a query throws, this line is skipped. The OnFilterSelected handler hides the
            // popup in that case, but a direct caller of LoadTasks must do so itself.
            await _loadingService.HideLoadingPopup();
        }

        public async void OnAddTaskToList(AssetTask assetTask)
        {
            // Fetches the full assets behind the task's ids under Tenant.Any with the flag
            // arguments shown, and hands them to AddAssetsToMyList subscribers. Because the method
            // is async void, the command cannot await it and does not receive its exceptions.
            var assets = await _assetDomainService.GetByIds(Tenant.Any, assetTask.AssetIds, true, false, false);
            AddAssetsToMyList(assets);
        }

        public void OnClearSelectedAssetList()
        {
            // The setter raises OnFilterSelected if a list was selected, and this call raises it
            // again. Clearing a selected list therefore reloads twice, while clearing an empty one
            // reloads once.
            SelectedAssetList = null;
            OnFilterSelected();
        }

        public void OnClearSelectedFilterOption()
        {
            // The setter's default branch hides both panels and raises the event itself. This
            // second raise reloads again, and each reload ends with an empty AssetTasks.
            SelectedFilterOption = null;
            OnFilterSelected();
        }

        public void OnClearSelectedLocation()
        {
            // If a location was selected the setter already raised the event, so the extra raise
            // here reloads a second time.
            SelectedLocation = null;
            OnFilterSelected();
        }

        public void OnClearSelectedOwner()
        {
            // Unlike the other clears, this raise is the only one, because the SelectedOwner
            // setter raises nothing when set to null.
            SelectedOwner = null;
            OnFilterSelected();
        }

        public void OnClearSelectedSortOption()
        {
            // The setter skips its own raise when no filter mode is set, so in that case only this
            // call triggers a reload.
            SelectedSortOption = null;
            OnFilterSelected();
        }

        /// <summary>
        /// Bridges the parameterless event to the async reload. Any exception from LoadTasks hides
        /// the loading popup and is shown to the user, not returned to the code that raised the event.
        /// </summary>
        private async void AllTasksViewModel_OnFilterSelected()
        {
            try
            {
                await LoadTasks();
            }
            catch (Exception ex)
            {
                await _loadingService.HideLoadingPopup();
                await _alertService.ShowError(ex.Message);
            }
        }
    }
}
