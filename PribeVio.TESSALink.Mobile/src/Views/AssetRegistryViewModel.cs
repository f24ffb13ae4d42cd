/*
 * Backs the asset register of one job task. Load takes the job and the task from a message, and
 * LoadView fetches any assets known only by id and rebuilds Items. FilterItems narrows Items into
 * FilteredItems by the pending/processed toggles and the search text, then recounts. Barcode and
 * RFID reads search for assets and add the new ones to the task through AddFoundAssets, which
 * reloads the view. JobTask is the state every step reads; its dirty flag is cleared after loading
 * and after saving, so GoBack asks only about later changes. Save writes the task through the job
 * service and swaps in the copy it returns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.Mobile.Views
{
    /// <summary>
    /// The asset register of one job task: lists the task's assets with their pending/processed
    /// state, adds assets by RFID read or through the find-asset screen, and saves the task.
    /// Mass actions on the selected rows live in AssetRegistryOptionsViewModel.
    /// </summary>
    public class AssetRegistryViewModel : DomainObject, IViewModel
    {
        private readonly IAssetDomainService _assetDomainService;
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private readonly ICurrentUser _currentUser;
        private readonly IJobDomainService _jobDomainService;

        /// <summary>
        /// FilteredItems holds the same row objects as Items, so selecting a filtered row also
        /// marks it in Items.
        /// </summary>
        private ObservableCollection<SelectableItem<MyJobTaskAsset>> _filteredItems;
        private bool _isFilterByPending;
        private bool _isFilterByProcessed;
        private ObservableCollection<SelectableItem<MyJobTaskAsset>> _items;
        private MyJob _job;
        private MyJobTask _jobTask;
        private int _pendingItemsCount;
        private int _processedItemsCount;
        private string _searchText;
        private int _selectedItemsCount;
        /// <summary>
        /// Flips on each sort. It starts false, so the first sort orders by number descending.
        /// </summary>
        private bool sortAscending;

        public AssetRegistryViewModel(IBackgroundProcessingService backgroundProcessingService, ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy)
        {
            _backgroundProcessingService = backgroundProcessingService;
            _currentUser = currentUser;
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(currentSessionService.GetUseConnectedServices());
            // Same job service as the task list and the registry options, so a saved task is read
            // back by the screens around it.
            _jobDomainService = domainServiceProxy.GetServiceProxy<IJobDomainService>(currentSessionService.GetUseConnectedServices());

            AddAssetCommand = new AsyncCommand(OnAddAsset);
            CheckUncheckCommand = new RelayCommand<SelectableItem<MyJobTaskAsset>>(OnCheckUncheck);
            ClearFiltersCommand = new RelayCommand(OnClearFilters);
            FilterPendingCommand = new RelayCommand(OnFilterPending);
            FilterProcessedCommand = new RelayCommand(OnFilterProcessed);
            GoBackCommand = new AsyncCommand(OnGoBack);
            InspectCommand = new RelayCommand<MyJobTaskAsset>(OnInspect);
            SaveCommand = new AsyncCommand(OnSave);
            SearchCommand = new RelayCommand(FilterItems);
            SortCommand = new RelayCommand(OnSort);
            ViewDetailsCommand = new RelayCommand<MyJobTaskAsset>(OnViewDetails);
            OnViewJobCommand = new RelayCommand(OnViewJob);
            OnViewJobTaskCommand = new RelayCommand(OnViewJobTask);
        }

        public ICommand AddAssetCommand { get; set; }

        public ICommand CheckUncheckCommand { get; set; }

        public ICommand ClearFiltersCommand { get; set; }

        public ObservableCollection<SelectableItem<MyJobTaskAsset>> FilteredItems
        {
            get => _filteredItems;
            set => SetProperty(ref _filteredItems, value);
        }

        public ICommand FilterPendingCommand { get; set; }

        public ICommand FilterProcessedCommand { get; set; }

        public ICommand GoBackCommand { get; set; }

        public bool HasSelectedItems => SelectedItemsCount > 0;

        public ICommand InspectCommand { get; set; }

        public bool IsFilterByPending
        {
            get => _isFilterByPending;
            set => SetProperty(ref _isFilterByPending, value);
        }

        public bool IsFilterByProcessed
        {
            get => _isFilterByProcessed;
            set => SetProperty(ref _isFilterByProcessed, value);
        }

        public bool IsValid => true;

        public ObservableCollection<SelectableItem<MyJobTaskAsset>> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public MyJob Job
        {
            get => _job;
            set => SetProperty(ref _job, value);
        }

        public MyJobTask JobTask
        {
            get => _jobTask;
            set => SetProperty(ref _jobTask, value);
        }

        public ICommand OnViewJobCommand { get; set; }

        public ICommand OnViewJobTaskCommand { get; set; }

        public int PendingItemsCount
        {
            get => _pendingItemsCount;
            set => SetProperty(ref _pendingItemsCount, value);
        }

        public int ProcessedItemsCount
        {
            get => _processedItemsCount;
            set => SetProperty(ref _processedItemsCount, value);
        }

        /// <summary>
        /// Set by the view: redraws the list rows after the view model changes them.
        /// </summary>
        public Action RefreshListViewCommand { get; set; }

        public ICommand SaveCommand { get; set; }

        public ICommand SearchCommand { get; set; }

        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        public int SelectedItemsCount
        {
            get => _selectedItemsCount;
            set
            {
                SetProperty(ref _selectedItemsCount, value);
                // HasSelectedItems follows the count, so its change is raised together with it.
                OnPropertyChanged(nameof(HasSelectedItems));
            }
        }

        public ICommand SortCommand { get; set; }

        public ICommand ViewDetailsCommand { get; set; }

        /// <summary>
        /// values[0] is an AssetRegistryViewMessage with the job task (and its job when known).
        /// </summary>
        public async Task Load(params object[] values)
        {
            // A first value that is not an AssetRegistryViewMessage is ignored.
            if (values != null && values.Any() && values[0] is AssetRegistryViewMessage message)
            {
                Job = message.MyJob;
                JobTask = message.MyJobTask;
                // The first view is built before any assets from the shared list are merged in.
                await LoadView();
                // Reading the task's assets in is no change of the user's.
                JobTask.SetIsDirty(false);

                // Assets put on the list from a search result ("Add to list") join this task, as
                // assets added from a list; the task is then saved with Save.
                if (App.MyListAssetIds.Any())
                {
                    // The ids are fetched in the user's tenant and added in one call. The shared
                    // list is then emptied so that a later load does not add them again.
                    JobTask.AddAssets(await _assetDomainService.GetByIds(_currentUser.TenantId, App.MyListAssetIds));
                    App.MyListAssetIds = new string[] { };
                    // Rebuilt again so that the merged assets appear as rows.
                    await LoadView();
                }
            }
        }

        /// <summary>
        /// Rebuilds the rows from the task's assets, keeping the rows the user had selected.
        /// </summary>
        public async Task LoadView()
        {
            if (JobTask == null)
            {
                return;
            }

            // A task read through the Web API names its assets by id only; they are read here.
            var unresolvedIds = JobTask.Assets.Where(n => n.Asset == null).Select(n => n.AssetId).ToArray();
            if (unresolvedIds.Any())
            {
                // All missing assets are fetched in one call. An id the service does not return
                // keeps a null Asset; such a row never matches a search and does not open details.
                var assets = await _assetDomainService.GetByIds(JobTask.TenantId, unresolvedIds);
                foreach (var taskAsset in JobTask.Assets.Where(n => n.Asset == null))
                    taskAsset.SetAsset(assets.FirstOrDefault(x => x.Id == taskAsset.AssetId));
            }

            // Selection is remembered by asset id because the rows are rebuilt as new
            // SelectableItem objects. For example, rows for ids A and C that were ticked before a
            // save stay ticked after it.
            var selectedIds = new HashSet<string>((Items ?? new ObservableCollection<SelectableItem<MyJobTaskAsset>>())
                .Where(n => n.IsSelected).Select(n => n.Item.AssetId));

            // Newest additions come first; a null asset list gives no rows.
            Items = new ObservableCollection<SelectableItem<MyJobTaskAsset>>((JobTask.Assets ?? new MyJobTaskAsset[0])
                .OrderByDescending(n => n.AddedOn)
                .Select(n => new SelectableItem<MyJobTaskAsset>(n) { IsSelected = selectedIds.Contains(n.AssetId) }));

            FilterItems();
        }

        /// <summary>
        /// Barcode read on this screen: the asset carrying the barcode is added to the task.
        /// </summary>
        public async void OnBarcodeRead(string barcode)
        {
            if (string.IsNullOrEmpty(barcode) || JobTask == null)
            {
                return;
            }

            var searchCriteria = SearchCriteria<Asset>.CreateNew();
            // Matches the barcode exactly.
            searchCriteria.AddItem("barcode", SearchCriteriaOperation.Equal, barcode);
            // Passes the task's barcode add method, so that barcode and RFID reads share the same
            // search, filter and add path.
            await AddFoundAssets(searchCriteria, "No asset was found with the scanned barcode.", JobTask.AddAssetsByBarcode);
        }

        /// <summary>
        /// RFID read on this screen: the assets carrying the chips are added to the task.
        /// </summary>
        public async void OnTagRead(string[] chipIds)
        {
            if (chipIds == null || !chipIds.Any() || JobTask == null)
            {
                return;
            }

            var searchCriteria = SearchCriteria<Asset>.CreateNew();
            searchCriteria.AddItem("chipId", SearchCriteriaOperation.In, chipIds);
            // A chip id must be in the read set and must not be null.
            searchCriteria.AddItem("chipId", SearchCriteriaOperation.IsNotNull);
            await AddFoundAssets(searchCriteria, "No asset was found with the scanned chip(s).", JobTask.AddAssetsByChipId);
        }

        /// <summary>
        /// Adds the assets the search finds to the task, except those already on it.
        /// </summary>
        private async Task AddFoundAssets(SearchCriteria<Asset> searchCriteria, string notFoundMessage, Action<IAsset[]> add)
        {
            IAsset[] assets = null;

            // The search runs as the background step. The checks and the add run in the follow-up
            // step, once assets is set.
            await _backgroundProcessingService.Run(async () =>
            {
                assets = await _assetDomainService.Search(_currentUser.TenantId, searchCriteria, false);
            }, async () =>
            {
                if (assets == null || !assets.Any())
                {
                    await App.AlertService.ShowMessage("Information", notFoundMessage);
                    return;
                }

                // Compared by asset id. If the search finds three assets and one is already on the
                // task, only the other two are added.
                var existingIds = (JobTask.Assets ?? new MyJobTaskAsset[0]).Select(n => n.AssetId).ToArray();
                var newAssets = assets.Where(n => !existingIds.Contains(n.Id)).ToArray();

                if (!newAssets.Any())
                {
                    await App.AlertService.ShowMessage("Information", "This asset is already on the registry.");
                    return;
                }

                // LoadView runs after the add so the new rows and counts appear.
                add(newAssets);
                await LoadView();
            });
        }

        /// <summary>
        /// Recounts the selection and the pending/processed totals after rows change.
        /// </summary>
        public void UpdateItemsCountProperties()
        {
            var assets = JobTask?.Assets ?? new MyJobTaskAsset[0];
            // The pending and processed counts cover every task asset, but the selection count
            // covers only the filtered rows. For example, 10 assets with 3 pending, filtered to
            // Pending with 2 ticked, gives 3, 7 and 2.
            PendingItemsCount = assets.Count(n => n.IsPending);
            ProcessedItemsCount = assets.Count(n => !n.IsPending);
            SelectedItemsCount = FilteredItems?.Count(n => n.IsSelected) ?? 0;
            // The rows are redrawn on the main thread, after the new items the binding hands the list there; the
            // loads run on the loading view's worker thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => RefreshListViewCommand?.Invoke());
        }

        private void FilterItems()
        {
            IEnumerable<SelectableItem<MyJobTaskAsset>> filtered = Items ?? new ObservableCollection<SelectableItem<MyJobTaskAsset>>();

            // One toggle on narrows the rows. Both on, or both off, shows everything.
            if (IsFilterByPending && !IsFilterByProcessed)
            {
                filtered = filtered.Where(n => n.Item.IsPending);
            }
            else if (IsFilterByProcessed && !IsFilterByPending)
            {
                filtered = filtered.Where(n => !n.Item.IsPending);
            }

            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                var text = SearchText.Trim();
                // The trimmed text is matched against number, serial and description, ignoring
                // case; "ab" matches the number "XAB-1". A row whose asset is unresolved never
                // matches.
                filtered = filtered.Where(n => Matches(n.Item.Asset as AssetProjection, text));
            }

            // A new collection every time, so any sort order is lost and rows return to newest
            // first.
            FilteredItems = new ObservableCollection<SelectableItem<MyJobTaskAsset>>(filtered);
            UpdateItemsCountProperties();
        }

        private static bool Matches(AssetProjection asset, string text)
        {
            if (asset == null)
            {
                return false;
            }

            return (asset.Number ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                || (asset.SerialNumber ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                || (asset.Description ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private async Task OnAddAsset()
        {
            // Adding needs the task-update scope, the same scope Save checks.
            if (!_currentUser.HasScope("update:my-job-task"))
            {
                await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
                return;
            }

            // The find screen receives this view model along with the job and the task.
            await _backgroundProcessingService.Navigate<FindAssetView>(this, Job, JobTask);
        }

        private void OnCheckUncheck(SelectableItem<MyJobTaskAsset> item)
        {
            if (item == null)
            {
                return;
            }

            // Only the row's flag changes; the counts are recomputed right after.
            item.IsSelected = !item.IsSelected;
            UpdateItemsCountProperties();
        }

        private void OnClearFilters()
        {
            IsFilterByPending = false;
            IsFilterByProcessed = false;
            // The search text is cleared too, so the full list comes back.
            SearchText = string.Empty;
            FilterItems();
        }

        private void OnFilterPending()
        {
            IsFilterByPending = !IsFilterByPending;
            FilterItems();
        }

        private void OnFilterProcessed()
        {
            IsFilterByProcessed = !IsFilterByProcessed;
            FilterItems();
        }

        /// <summary>
        /// Unsaved task changes (assets added by scan or find) need a confirmed discard.
        /// </summary>
        private async Task OnGoBack()
        {
            if (JobTask != null && JobTask.GetIsDirty())
            {
                if (!await App.AlertService.ShowYesNoQuestion("Do you want to discard the changes?"))
                {
                    return;
                }
            }

            await _backgroundProcessingService.GoBack();
        }

        /// <summary>
        /// Opens the forms of one task asset; the full asset is loaded first.
        /// </summary>
        private async void OnInspect(MyJobTaskAsset item)
        {
            if (item == null)
            {
                return;
            }

            IAsset asset = null;
            await _backgroundProcessingService.Run(async () =>
            {
                asset = await _assetDomainService.GetById(JobTask.TenantId, item.AssetId, false);
            }, async () =>
            {
                // If the asset cannot be fetched, nothing opens.
                if (asset != null)
                {
                    await _backgroundProcessingService.Navigate<AssetFormListView>(asset, JobTask);
                }
            });
        }

        private async Task OnSave()
        {
            if (!_currentUser.HasScope("update:my-job-task"))
            {
                await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
                return;
            }

            await _backgroundProcessingService.Run(async () =>
            {
                var saved = await _jobDomainService.UpdateTask(JobTask.TenantId, JobTask.JobId, JobTask.Id, JobTask, true);
                // The returned copy replaces JobTask only when it is a MyJobTask; otherwise the
                // edited task stays.
                if (saved is MyJobTask savedTask)
                {
                    JobTask = savedTask;
                }

                // Marked clean inside the background step, so GoBack no longer asks about assets
                // that were just saved.
                JobTask.SetIsDirty(false);
            }, async () =>
            {
                await LoadView();
                // The view is rebuilt from the saved task, and the task list is marked to reload
                // when it is shown again.
                _backgroundProcessingService.MarkViewToBeRefreshedOnAppear<TaskListView>();
            });
        }

        private void OnSort()
        {
            if (FilteredItems == null || !FilteredItems.Any())
            {
                return;
            }

            // Orders the visible rows by asset number, with unresolved assets sorting as null. The
            // direction alternates on each tap.
            var ordered = sortAscending
                ? FilteredItems.OrderBy(n => (n.Item.Asset as AssetProjection)?.Number)
                : FilteredItems.OrderByDescending(n => (n.Item.Asset as AssetProjection)?.Number);
            sortAscending = !sortAscending;
            // Only FilteredItems is reordered; the next filter or reload puts the rows back in
            // newest-first order.
            FilteredItems = new ObservableCollection<SelectableItem<MyJobTaskAsset>>(ordered);
        }

        private async void OnViewDetails(MyJobTaskAsset item)
        {
            // A row whose asset was never resolved does not open.
            if (item?.Asset == null)
            {
                return;
            }

            await _backgroundProcessingService.Navigate<AssetDetailsView>(item.Asset);
        }

        private async void OnViewJob()
        {
            // Returns straight to the job list. Unlike GoBackCommand, it asks nothing about
            // unsaved changes.
            await _backgroundProcessingService.GoBack<JobListView>();
        }

        private async void OnViewJobTask()
        {
            // Returns straight to the task list, also without the unsaved-changes question.
            await _backgroundProcessingService.GoBack<TaskListView>();
        }
    }
}
