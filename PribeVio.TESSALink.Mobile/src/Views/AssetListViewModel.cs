/*
 * Drives the mobile asset search results screen: it turns an AssetSearchCriteria into a server
 * search, shows the results as pinnable, selectable rows, and runs mass actions on the selected
 * rows. Load builds the query through BuildSearchCriteria, stores the rows in Items, and also puts
 * them in FilteredItems, which is the list the screen shows and which filtering and sorting
 * replace. Pinning writes asset ids into the shared session PinnedAssets collection, and
 * PinnedBadge is recomputed from it after each change. Selection, pinning and add-to-list act on
 * FilteredItems, while certificate and reorder actions read the selected rows from Items. Images,
 * visual-inspection dates and GPS updates are loaded by fire-and-forget tasks after the main work.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.ViewModels;
using PribeVio.Ignite.ViewModels.Services;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class AssetListViewModel : DomainObject, IViewModel
    {
        /// <summary>
        /// Each domain service except certificates is requested in connected or local mode
        /// according to the session flag read in the constructor.
        /// </summary>
        private readonly IAssetDomainService _assetDomainService;
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private readonly ICertificateDomainService _certificateDomainService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly ICurrentUser _currentUser;
        private readonly IFileDomainService _fileDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly ILocationDomainService _locationDomainService;
        private readonly ITenantDomainService _tenantDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;
        private AssetFilterOption _assetFilterOption;
        private AssetFilterOption[] _assetFilterOptions;
        private IFilePreviewService _filePreviewService;
        /// <summary>
        /// The list the view binds to; it holds either the Items instance itself (filter Any) or a
        /// new filtered or sorted copy of it.
        /// </summary>
        private ObservableCollection<PinnableItem<IAssetProjection>> _filteredItems = new ObservableCollection<PinnableItem<IAssetProjection>>();
        private bool _isDetailsView;
        private bool _isFilterByPinned;
        /// <summary>
        /// Full result set of the last Load; filters and sorts derive FilteredItems from it without
        /// querying again.
        /// </summary>
        private ObservableCollection<PinnableItem<IAssetProjection>> _items = new ObservableCollection<PinnableItem<IAssetProjection>>();
        private MyJob _myJob;
        private MyJobTask _myJobTask;
        private int _pinnedBadge;
        /// <summary>
        /// Holds the search results while pinned mode has replaced Items, so turning pinned mode
        /// off can restore them.
        /// </summary>
        private ObservableCollection<PinnableItem<IAssetProjection>> _searchItems;
        private string _searchText;
        private int selectedItemsCount;
        /// <summary>
        /// Starts false, so the first sort gives descending numbers and each later sort flips the
        /// direction.
        /// </summary>
        private bool sortAscending;

        public AssetListViewModel(IBackgroundProcessingService backgroundProcessingService, ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy, IFilePreviewService filePreviewService)
        {
            _backgroundProcessingService = backgroundProcessingService;
            _currentSessionService = currentSessionService;
            _currentUser = currentUser;
            _filePreviewService = filePreviewService;

            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(currentSessionService.GetUseConnectedServices());
            // The certificate service is always requested with true, unlike the others, which
            // follow GetUseConnectedServices.
            _certificateDomainService = domainServiceProxy.GetServiceProxy<ICertificateDomainService>(true);
            _fileDomainService = domainServiceProxy.GetServiceProxy<IFileDomainService>(currentSessionService.GetUseConnectedServices());
            _formDomainService = domainServiceProxy.GetServiceProxy<IFormDomainService>(currentSessionService.GetUseConnectedServices());
            _locationDomainService = domainServiceProxy.GetServiceProxy<ILocationDomainService>(currentSessionService.GetUseConnectedServices());
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(currentSessionService.GetUseConnectedServices());
            _userPreferencesDomainService = domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>(_currentSessionService.GetUseConnectedServices());

            AddToListCommand = new Command(OnAddToList);
            CheckUncheckCommand = new RelayCommand<PinnableItem<IAssetProjection>>(OnCheckUncheck);
            ClearFiltersCommand = new AsyncCommand(OnClearFilters);
            // Replacing FilteredItems with a copy makes SetProperty raise a change, so the bound
            // list rebuilds its rows in the new layout.
            ExpandDetailsCommand = new Command(() =>
            {
                IsDetailsView = !IsDetailsView;
                FilteredItems = new ObservableCollection<PinnableItem<IAssetProjection>>(FilteredItems);
            });
            FilterCommand = new AsyncCommand(OnFilterCommand);
            FilterPinnedCommand = new AsyncCommand(OnFiterPinned);
            GetLastCertificateCommand = new RelayCommandAsync(OnGetLastCertificate);
            InspectCommand = new RelayCommand<IAssetProjection>(OnInspect);
            LoadAssetFilterOptionsCommand = new AsyncCommand(OnLoadAssetFilterOptions);
            PinUnpinItemCommand = new RelayCommand<PinnableItem<IAssetProjection>>(OnPinUnpinItem);
            ReorderCommand = new AsyncCommand(OnReorder);
            SearchCommand = new AsyncCommand(OnSearch);
            ShareCommand = new AsyncCommand(OnShare);
            ShowItemActionsCommand = new RelayCommand<PinnableItem<IAssetProjection>>(OnShowItemActions);
            SortCommand = new Command(OnSort);
            ViewDetailsCommand = new RelayCommand<IAssetProjection>(OnViewDetails);
            VisualInspectionCommand = new RelayCommand<IAssetProjection>(OnVisualInspection);

            // The session may already hold pins from earlier screens, so the badge starts from
            // their count and not from zero.
            PinnedBadge = _currentSessionService.PinnedAssets.Count;
        }

        public ICommand AddToListCommand { get; set; }

        public AssetFilterOption AssetFilterOption
        {
            get => _assetFilterOption;
            // FilterByOption gets the new value as a parameter, so it can run before the field is
            // stored. It runs only on a real change, but CheckedOut leaves FilteredItems as it is.
            set
            {
                if (_assetFilterOption != value)
                {
                    FilterByOption(value);
                }

                SetProperty(ref _assetFilterOption, value);
            }
        }

        public AssetFilterOption[] AssetFilterOptions
        {
            get => _assetFilterOptions;
            set => SetProperty(ref _assetFilterOptions, value);
        }

        /// <summary>
        /// Page size for large result sets, read once from user preferences; null means not yet
        /// loaded, and Load falls back to 1000 when it stays null.
        /// </summary>
        public int? _pageSize { get; set; }
        public ICommand CheckUncheckCommand { get; set; }

        public ICommand ClearFiltersCommand { get; set; }

        /// <summary>
        /// Details view lays descriptions out side by side; the compact view stacks them.
        /// </summary>
        public StackOrientation DescriptionOrientation
        {
            get => IsDetailsView ? StackOrientation.Horizontal : StackOrientation.Vertical;
        }

        public ICommand ExpandDetailsCommand { get; set; }
        public ICommand FilterCommand { get; set; }

        public ObservableCollection<PinnableItem<IAssetProjection>> FilteredItems
        {
            get => _filteredItems;
            set => SetProperty(ref _filteredItems, value);
        }

        public ICommand FilterPinnedCommand { get; set; }

        public ICommand GetLastCertificateCommand { get; set; }

        public bool HasSelectedItems
        {
            // Derived from SelectedItemsCount, whose setter raises the change for this property
            // too.
            get => SelectedItemsCount > 0;
        }

        public ICommand InspectCommand { get; set; }

        public bool IsDetailsView
        {
            get => _isDetailsView;
            set
            {
                SetProperty(ref _isDetailsView, value);
                OnPropertyChanged(nameof(DescriptionOrientation));
            }
        }

        public bool IsFilterByPinned
        {
            get => _isFilterByPinned;
            set => SetProperty(ref _isFilterByPinned, value);
        }

        public bool IsValid { get; set; }

        public ObservableCollection<PinnableItem<IAssetProjection>> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public ICommand LoadAssetFilterOptionsCommand { get; set; }

        public MyJob MyJob
        {
            get => _myJob;
            set => SetProperty(ref _myJob, value);
        }

        public MyJobTask MyJobTask
        {
            get => _myJobTask;
            set => SetProperty(ref _myJobTask, value);
        }

        public int PinnedBadge
        {
            get => _pinnedBadge;
            set => SetProperty(ref _pinnedBadge, value);
        }

        public ICommand PinUnpinItemCommand { get; set; }

        /// <summary>
        /// Set by the view and called by OnShowItemActions after the action panels change, so it
        /// must be assigned before that command runs.
        /// </summary>
        public Action RefreshListViewCommand { get; set; }

        public ICommand ReorderCommand { get; set; }

        public ICommand SearchCommand { get; set; }

        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        public int SelectedItemsCount
        {
            get => selectedItemsCount;
            set
            {
                SetProperty(ref selectedItemsCount, value);
                OnPropertyChanged(nameof(HasSelectedItems));
            }
        }

        public ICommand ShareCommand { get; set; }

        public ICommand ShowItemActionsCommand { get; set; }

        public ICommand SortCommand { get; set; }

        public ICommand ViewDetailsCommand { get; set; }

        public ICommand VisualInspectionCommand { get; set; }

        /// <summary>
        /// Handed to the login screen when the online token has expired, so the certificate request
        /// runs again after the user signs in.
        /// </summary>
        private Action RegenarateCertAction
        {
            get
            {
                return new Action(async () =>
                {
                    await OnGetLastCertificate();
                });
            }
        }

        /// <summary>
        /// Asks for preferences only while _pageSize is null. If the preferences come back null, it
        /// stays null and the next call asks again.
        /// </summary>
        public async Task GetUserPreferencesPageSize()
        {
            if (_pageSize == null)
            {
                IUserPreferences userPreferences = await _userPreferencesDomainService.GetPreferences();
                if (userPreferences != null)
                {
                    _pageSize = userPreferences.MaximumFetchedRecords;
                }
            }
        }

        /// <summary>
        /// Expects an AssetSearchCriteria as the first argument and returns silently otherwise.
        /// Pinned searches fetch the pinned ids directly; other searches may loop through several
        /// fields when searching by priority. Errors from any step are shown in an error alert.
        /// </summary>
        public async Task Load(params object[] values)
        {
            try
            {
                if (values == null || !values.Any() || !(values[0] is AssetSearchCriteria assetSearchCriteria))
                {
                    return;
                }

                await GetUserPreferencesPageSize();
                SearchText = assetSearchCriteria.SearchText;

                IAssetProjection[] assets = Array.Empty<IAssetProjection>();
                // Pinned mode skips criteria building entirely and loads exactly the ids in the
                // session's pin list.
                if (assetSearchCriteria.IsSearchByPinned)
                {
                    assets = await _assetDomainService.GetByIds(_currentUser.TenantId, _currentSessionService.PinnedAssets.ToArray(), true, false, false);
                }
                else
                {
                    // Each pass builds fresh criteria, because BuildSearchCriteria advances the
                    // priority field on the shared assetSearchCriteria. Example: with option Any
                    // the first pass searches AssetNumber; if that finds nothing, the next passes
                    // try SerialNumber, then Description, and so on, until one finds rows or the
                    // chain ends.
                    do
                    {
                        var searchCriteria = SearchCriteria<AssetProjection>.CreateNew();
                        // One more than the 250-row warning limit, so a result of 251 rows shows
                        // that the search overflowed without fetching the whole set.
                        searchCriteria.PageSize = 251;
                        searchCriteria.PageNumber = 1;
                        bool canSearch = await BuildSearchCriteria(assetSearchCriteria, searchCriteria);

                        if (!canSearch)
                        {
                            // In a do-while, continue jumps to the loop condition. A failed
                            // Customer lookup keeps priority mode on and the array empty, so the
                            // loop goes on to Location; the Location step clears priority mode, so
                            // the loop then ends.
                            continue;
                        }

                        assets = await _assetDomainService.Project(_currentUser.TenantId, searchCriteria, true, false, true);

                        if (assets.Length > 250)
                        {
                            // If the user declines, the first 251 rows already fetched are kept
                            // and shown.
                            bool Continue = await App.AlertService.ShowYesNoQuestion("Result is more than 250 records:\n\nWe recommend narrowing your search criteria to something more specific. Returning more than 250 records will take additional time and resources on your device. Do you want to continue?");
                            if (Continue)
                            {
                                // Repeats the same query with the larger page size: the preference
                                // value, or 1000 when none was loaded.
                                searchCriteria.PageSize = _pageSize ?? 1000;
                                assets = await _assetDomainService.Project(_currentUser.TenantId, searchCriteria, true, false, true);
                            }
                        }

                        if (!string.IsNullOrEmpty(assetSearchCriteria.Barcode) || (assetSearchCriteria.Rfids != null && assetSearchCriteria.Rfids.Any()))
                        {
                            // A barcode or RFID hit means the device is near those assets, so
                            // their GPS position is updated in the background without awaiting the
                            // result.
                            Task.Run(() => UpdateAssetCoordinates(assets));
                        }
                    } while (assets.Length == 0 && assetSearchCriteria.IsSearchingByPriority);
                }

                if (assets != null && assets.Any())
                {
                    // Once a field has matched, the criteria go back to Any, so a later Load with
                    // the same object starts the priority chain from the beginning.
                    if (assetSearchCriteria.IsSearchingByPriority)
                    {
                        assetSearchCriteria.IsSearchingByPriority = false;
                        assetSearchCriteria.AssetSearchOption = AssetSearchOption.Any;
                    }

                    // Items and FilteredItems start as the same instance, so filter Any and
                    // selection changes see the same rows.
                    Items = FilteredItems = new ObservableCollection<PinnableItem<IAssetProjection>>(assets.Select(x => new PinnableItem<IAssetProjection>(x)));
                    // Marks rows whose id is already in the session pin list, so pins made
                    // elsewhere appear on these results.
                    foreach (PinnableItem<IAssetProjection> add in FilteredItems.Where(n => _currentSessionService.PinnedAssets.Any(x => x == (n.Item as AssetProjection).Id)))
                    {
                        add.IsPinned = true;
                    }

                    // Image bytes are loaded in the background after the rows are bound, so the
                    // list appears before any file is fetched.
                    Task.Run(() => LoadAssetImages());
                }
                else
                {
                    await App.AlertService.ShowMessage("Asset Search", "No data found.");

                    // GoBack runs on the UI thread, because navigation from this async path may
                    // not be on it; it returns the user to the search screen.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await _backgroundProcessingService.GoBack();
                    });
                }

                // Runs for empty results too, so the filter picker always has every enum value to
                // offer.
                await OnLoadAssetFilterOptions();
            }
            catch (Exception ex)
            {
                await App.AlertService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Pins or unpins every selected visible row and keeps the session pin list in step. Rows
        /// hidden by the current filter are left alone even if selected.
        /// </summary>
        public void OnPinUnpinCommand(bool isPinned)
        {
            foreach (PinnableItem<IAssetProjection> add in FilteredItems.Where(n => n.IsSelected))
            {
                if (isPinned)
                {
                    add.IsPinned = true;
                    _currentSessionService.PinnedAssets.Add((add.Item as AssetProjection).Id);
                }
                else
                {
                    add.IsPinned = false;
                    _currentSessionService.PinnedAssets.Remove((add.Item as AssetProjection).Id);
                }
            }

            PinnedBadge = _currentSessionService.PinnedAssets.Count;
        }

        /// <summary>
        /// Toggles one row and adds or removes its id in the session list in the same step, so the
        /// row flag and the shared list agree.
        /// </summary>
        public void OnPinUnpinItem(PinnableItem<IAssetProjection> item)
        {
            item.IsPinned = !item.IsPinned;
            if (item.IsPinned)
            {
                _currentSessionService.PinnedAssets.Add((item.Item as AssetProjection).Id);
            }
            else
            {
                _currentSessionService.PinnedAssets.Remove((item.Item as AssetProjection).Id);
            }

            PinnedBadge = _currentSessionService.PinnedAssets.Count;
        }

        /// <summary>
        /// Fetches the current state of every asset in Items by id and copies status, due date, due
        /// status, owner, location and description into the existing projections, so the rows
        /// update without rebuilding the collections.
        /// </summary>
        public async Task RefreshList()
        {
            await _backgroundProcessingService.Run(async () =>
            {
                var assetIds = Items.Select(n => (n.Item as DomainEntity).Id).ToArray();
                var assets = await _assetDomainService.GetByIds(_currentUser.TenantId, assetIds, true, true, true);

                foreach (var selectableItem in Items)
                {
                    // Pin flags are recomputed from the session list, because another screen may
                    // have changed it while this one was hidden.
                    selectableItem.IsPinned = _currentSessionService.PinnedAssets.Any(n => n == (selectableItem.Item as DomainEntity).Id);
                    // Items with no match in the returned array keep their old values.
                    var asset = assets.FirstOrDefault(n => (n as DomainEntity).Id == (selectableItem.Item as DomainEntity).Id);

                    if (asset != null)
                    {
                        (selectableItem.Item as AssetProjection).ResolvedStatus = asset.ResolvedStatus;
                        (selectableItem.Item as AssetProjection).NextDueDate = asset.NextDueDate;
                        (selectableItem.Item as AssetProjection).NextDueStatus = asset.NextDueStatus;
                        (selectableItem.Item as AssetProjection).Owner = asset.Owner;
                        (selectableItem.Item as AssetProjection).Location = asset.Location;
                        (selectableItem.Item as AssetProjection).Description = asset.Description;
                    }
                }
            }, false);
            // Runs after the background work has finished, so the badge reflects the pin list the
            // loop has just read.
            PinnedBadge = _currentSessionService.PinnedAssets.Count;
        }

        /// <summary>
        /// Maps the five filter options that match a stored asset status to that status; Current,
        /// Due, Overdue, CheckedOut and Any have no status and throw ArgumentException.
        /// </summary>
        private static AssetStatusType GetAssetStatusFilter(AssetFilterOption assetFilterOption)
        {
            switch (assetFilterOption)
            {
                case AssetFilterOption.Active:
                    return AssetStatusType.Active;

                case AssetFilterOption.Deactivated:
                    return AssetStatusType.Deactivated;

                case AssetFilterOption.OutOfService:
                    return AssetStatusType.OutOfService;

                case AssetFilterOption.Scrapped:
                    return AssetStatusType.Scrapped;

                case AssetFilterOption.UnableToInspect:
                    return AssetStatusType.UTI;

                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Gives the server field path for the search options that map to a single field; Customer
        /// and Location are resolved to id lists in BuildSearchCriteria, and any other value throws
        /// ArgumentException.
        /// </summary>
        private static string GetSearchFieldName(AssetSearchOption assetSearchOption)
        {
            switch (assetSearchOption)
            {
                case AssetSearchOption.AssetNumber:
                    return "number";

                case AssetSearchOption.CustomerPo:
                    return "form.custPO";

                case AssetSearchOption.Description:
                    return "description";

                case AssetSearchOption.SerialNumber:
                    return "serialNumber";

                case AssetSearchOption.WorkOrderNumber:
                    return "form.order";

                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Yields only Equal or Contains. Include is checked last, so if both flags are set the
        /// result is Contains, and the starts-with type falls back to Contains here as well.
        /// </summary>
        private static SearchCriteriaOperation GetSearchType(AssetSearchCriteria assetSearchCriteria)
        {
            SearchCriteriaOperation operation = SearchCriteriaOperation.Contains;
            if (assetSearchCriteria.IsExactMatchSearchType)
            {
                operation = SearchCriteriaOperation.Equal;
            }
            if (assetSearchCriteria.IsIncludeSearchType)
            {
                operation = SearchCriteriaOperation.Contains;
            }

            return operation;
        }

        /// <summary>
        /// Adds filters to searchCriteria and returns false when this pass has nothing to search
        /// for. Barcode wins over RFID, and either one returns at once, so status and time-frame
        /// filters are never added to scan searches.
        /// </summary>
        private async Task<bool> BuildSearchCriteria(AssetSearchCriteria assetSearchCriteria, SearchCriteria<AssetProjection> searchCriteria)
        {
            if (!string.IsNullOrEmpty(assetSearchCriteria.Barcode))
            {
                searchCriteria.AddItem("barcode", SearchCriteriaOperation.Equal, assetSearchCriteria.Barcode);
                return true;
            }
            else if (assetSearchCriteria.Rfids != null && assetSearchCriteria.Rfids.Any())
            {
                searchCriteria.AddItem("chipId", SearchCriteriaOperation.In, assetSearchCriteria.Rfids);
                // Adds a not-null chipId clause alongside the In list, so assets without a chip id
                // are left out.
                searchCriteria.AddItem("chipId", SearchCriteriaOperation.IsNotNull, null);
                return true;
            }

            var operation = GetSearchType(assetSearchCriteria);
            if (!string.IsNullOrEmpty(assetSearchCriteria.SearchText))
            {
                // In priority mode this switch moves to the next field before the query is built,
                // so each call tries a field the last call did not.
                if (assetSearchCriteria.IsSearchingByPriority)
                {
                    switch (assetSearchCriteria.AssetSearchOption)
                    {
                        case AssetSearchOption.Any:
                            {
                                break;
                            }

                        case AssetSearchOption.AssetNumber:
                            {
                                assetSearchCriteria.AssetSearchOption = AssetSearchOption.SerialNumber;
                                break;
                            }

                        case AssetSearchOption.SerialNumber:
                            {
                                assetSearchCriteria.AssetSearchOption = AssetSearchOption.Description;
                                break;
                            }

                        case AssetSearchOption.Description:
                            {
                                // Connected sessions try the customer PO and work-order fields;
                                // local sessions skip them and go straight to Customer.
                                if (_currentSessionService.UseConnectedServices)
                                {
                                    assetSearchCriteria.AssetSearchOption = AssetSearchOption.CustomerPo;
                                }
                                else
                                {
                                    assetSearchCriteria.AssetSearchOption = AssetSearchOption.Customer;
                                }

                                break;
                            }

                        case AssetSearchOption.CustomerPo:
                            {
                                if (_currentSessionService.UseConnectedServices)
                                {
                                    assetSearchCriteria.AssetSearchOption = AssetSearchOption.WorkOrderNumber;
                                }
                                else
                                {
                                    assetSearchCriteria.AssetSearchOption = AssetSearchOption.Customer;
                                }

                                break;
                            }

                        case AssetSearchOption.WorkOrderNumber:
                            {
                                assetSearchCriteria.AssetSearchOption = AssetSearchOption.Customer;
                                break;
                            }

                        case AssetSearchOption.Customer:
                            {
                                assetSearchCriteria.AssetSearchOption = AssetSearchOption.Location;
                                break;
                            }

                        case AssetSearchOption.Location:
                            // End of the chain: the option is reset, priority mode is turned off,
                            // and false tells Load to stop looping with no results.
                            assetSearchCriteria.AssetSearchOption = AssetSearchOption.Any;
                            assetSearchCriteria.IsSearchingByPriority = false;

                            return false;
                    }
                }

                // A plain Any search becomes the start of the priority chain; the first field
                // tried is AssetNumber.
                if (assetSearchCriteria.AssetSearchOption == AssetSearchOption.Any)
                {
                    assetSearchCriteria.IsSearchingByPriority = true;
                    assetSearchCriteria.AssetSearchOption = AssetSearchOption.AssetNumber;
                }

                if (assetSearchCriteria.AssetSearchOption != AssetSearchOption.Any)
                {
                    if (assetSearchCriteria.AssetSearchOption == AssetSearchOption.Customer || assetSearchCriteria.AssetSearchOption == AssetSearchOption.Location)
                    {
                        if (assetSearchCriteria.AssetSearchOption == AssetSearchOption.Customer)
                        {
                            // Fetches every customer with empty criteria and matches names on the
                            // device, so the text match here is trimmed and case-insensitive
                            // whatever the server does.
                            var customers = await _tenantDomainService.ProjectCustomers(_currentUser.TenantId, SearchCriteria<TenantProjection>.CreateNew());
                            var ownerIds = new string[] { };
                            if (assetSearchCriteria.IsExactMatchSearchType)
                            {
                                // Example: search text "  Acme " matches a contact name "ACME",
                                // because both sides are trimmed and lower-cased before Equals.
                                ownerIds = customers.Where(n => (n.CorporateContact != null && !string.IsNullOrEmpty(n.CorporateContact.Name) && n.CorporateContact.Name.Trim().ToLowerInvariant().Equals(assetSearchCriteria.SearchText.Trim().ToLowerInvariant()))).Select(n => (n as DomainEntity).Id).ToArray();
                            }
                            else if (assetSearchCriteria.IsIncludeSearchType)
                            {
                                ownerIds = customers.Where(n => (n.CorporateContact != null && !string.IsNullOrEmpty(n.CorporateContact.Name) && n.CorporateContact.Name.Trim().ToLowerInvariant().Contains(assetSearchCriteria.SearchText.Trim().ToLowerInvariant()))).Select(n => (n as DomainEntity).Id).ToArray();
                            }
                            else if (assetSearchCriteria.IsStartsWithSearchType)
                            {
                                ownerIds = customers.Where(n => (n.CorporateContact != null && !string.IsNullOrEmpty(n.CorporateContact.Name) && n.CorporateContact.Name.Trim().ToLowerInvariant().StartsWith(assetSearchCriteria.SearchText.Trim().ToLowerInvariant()))).Select(n => (n as DomainEntity).Id).ToArray(); ;
                            }

                            // When no customer matches, or no match type flag is set and ownerIds
                            // stays empty, this pass has nothing to search.
                            if (ownerIds.Length == 0)
                            {
                                return false;
                            }

                            searchCriteria.AddItem("ownerId", SearchCriteriaOperation.In, ownerIds);
                        }
                        else if (assetSearchCriteria.AssetSearchOption == AssetSearchOption.Location)
                        {
                            // Locations are searched on the server by name with the Equal or
                            // Contains operation from GetSearchType, and the assets are then
                            // filtered by the matching location ids.
                            var locationSearchCriteria = SearchCriteria<Location>.CreateNew(SearchCriteriaItem<Location>.CreateNew("name", operation, assetSearchCriteria.SearchText));
                            var locations = await _locationDomainService.SearchByCustomers(_currentUser.TenantId, locationSearchCriteria);

                            if (locations.Length == 0)
                            {
                                return false;
                            }

                            List<Location> locationList = new List<Location>();
                            foreach (var location in locations)
                            {
                                locationList.Add((Location)location);
                            }

                            searchCriteria.AddItem("locationId", SearchCriteriaOperation.In, locationList.Select(n => n.Id).ToArray());
                        }
                    }
                    else
                    {
                        searchCriteria.AddItem(GetSearchFieldName(assetSearchCriteria.AssetSearchOption), operation, assetSearchCriteria.SearchText, null, SearchCriteriaCondition.And, true);
                    }
                }
            }

            // Only filters that match a stored status are sent to the server; the due-date filters
            // are applied only on the device by FilterByOption.
            if (assetSearchCriteria.AssetFilterOption == AssetFilterOption.Active ||
                assetSearchCriteria.AssetFilterOption == AssetFilterOption.Deactivated ||
                assetSearchCriteria.AssetFilterOption == AssetFilterOption.OutOfService ||
                assetSearchCriteria.AssetFilterOption == AssetFilterOption.Scrapped ||
                assetSearchCriteria.AssetFilterOption == AssetFilterOption.UnableToInspect)
            {
                searchCriteria.AddItem("currentStatus", SearchCriteriaOperation.Equal, GetAssetStatusFilter(assetSearchCriteria.AssetFilterOption));
            }

            if (assetSearchCriteria.AssetFilterOption == AssetFilterOption.CheckedOut)
            {
                // Checked-out assets are found through the operation type of their check-in/out
                // record, not through their status.
                searchCriteria.AddItem("assetCheckInOut.operationType", SearchCriteriaOperation.Equal, AssetCheckOperationType.CheckOut, null, SearchCriteriaCondition.And, true);
            }

            if (!assetSearchCriteria.IsTimeFrameEverything)
            {
                // Counts back from today's UTC date: 30 days uses today and the 29 days before it,
                // and otherwise 180 days uses today and the 179 days before it. Example: on the
                // 30th day of a month, 30 days gives the 1st at midnight UTC.
                DateTime lastDate = assetSearchCriteria.IsTimeFrame30Days ? DateTime.UtcNow.AddDays(-29).Date : DateTime.UtcNow.AddDays(-179).Date;
                searchCriteria.AddItem("createdDate", SearchCriteriaOperation.GreaterThanOrEqual, lastDate, null, SearchCriteriaCondition.And, true);
            }

            return true;
        }

        /// <summary>
        /// Filters Items on the device by status or due status into a new FilteredItems list. Any
        /// reuses the Items instance, and CheckedOut makes no change, because these rows carry no
        /// check-out data.
        /// </summary>
        private void FilterByOption(AssetFilterOption value)
        {
            switch (value)
            {
                case AssetFilterOption.Any:
                    FilteredItems = Items;
                    break;

                case AssetFilterOption.Active:
                    FilteredItems = new ObservableCollection<PinnableItem<IAssetProjection>>(Items.Where(n => n.Item.CurrentStatus == AssetStatusType.Active));
                    break;

                case AssetFilterOption.Deactivated:
                    FilteredItems = new ObservableCollection<PinnableItem<IAssetProjection>>(Items.Where(n => n.Item.CurrentStatus == AssetStatusType.Deactivated));
                    break;

                case AssetFilterOption.OutOfService:
                    FilteredItems = new ObservableCollection<PinnableItem<IAssetProjection>>(Items.Where(n => n.Item.CurrentStatus == AssetStatusType.OutOfService));
                    break;

                case AssetFilterOption.Scrapped:
                    FilteredItems = new ObservableCollection<PinnableItem<IAssetProjection>>(Items.Where(n => n.Item.CurrentStatus == AssetStatusType.Scrapped));
                    break;

                case AssetFilterOption.Current:
                    FilteredItems = new ObservableCollection<PinnableItem<IAssetProjection>>(Items.Where(n => n.Item.NextDueStatus == DueStatus.Current));
                    break;

                case AssetFilterOption.Due:
                    FilteredItems = new ObservableCollection<PinnableItem<IAssetProjection>>(Items.Where(n => n.Item.NextDueStatus == DueStatus.Due));
                    break;

                case AssetFilterOption.Overdue:
                    FilteredItems = new ObservableCollection<PinnableItem<IAssetProjection>>(Items.Where(n => n.Item.NextDueStatus == DueStatus.Overdue));
                    break;

                case AssetFilterOption.UnableToInspect:
                    FilteredItems = new ObservableCollection<PinnableItem<IAssetProjection>>(Items.Where(n => n.Item.CurrentStatus == AssetStatusType.UTI));
                    break;

                case AssetFilterOption.CheckedOut:
                    break;
            }
        }

        private async Task GetLastVisualInspection(PinnableItem<IAssetProjection> item)
        {
            // Runs only while the row is marked as still loading and its action panel is open, so
            // a closed panel or a label already loaded costs no request.
            if (item.IsLoadingVisualInspection && item.IsShowingActions)
            {
                if (item.Item is AssetProjection assetProjection)
                {
                    // Takes the first completed form built from the configured visual-inspection
                    // template, in the order GetCompletedWork returns them.
                    var lastVisualInspection = (await _formDomainService.GetCompletedWork(assetProjection.TenantId, assetProjection.Id)).FirstOrDefault(n => n.Status == FormStatus.Completed && n.FormTemplateId == App.MobileAppOptions.VisualInspectionFormTemplateId);
                    if (lastVisualInspection != null)
                    {
                        if (lastVisualInspection.CompletedDate.HasValue)
                        {
                            item.VisualInspectionLabel = lastVisualInspection.CompletedDate.Value.ToString(App.CurrentSessionService.DateFormatPreference.GeneralDateFormat);
                        }
                    }

                    // Cleared even when no inspection is found, so later panel openings don't
                    // query again; it stays set if the row isn't an AssetProjection.
                    item.IsLoadingVisualInspection = false;
                }
            }
        }

        private async Task LoadAssetImages()
        {
            // The rows are the ones shown when loading starts; a filter or sort meanwhile puts
            // another list in FilteredItems.
            var items = FilteredItems;
            for (int i = 0; i < items.Count; i++)
            {
                // Rows with no image get an empty Attachment, so the view always has an image
                // object to bind to.
                if (items[i].Item.Image == null)
                {
                    (items[i].Item as AssetProjection).Image = new Attachment();
                }

                // Only images with a stored file name are fetched; the bytes are written into the
                // shared projection, so every list that holds this row sees them.
                if (items[i].Item.Image != null && !string.IsNullOrEmpty(items[i].Item.Image.InternalName))
                {
                    var file = await _fileDomainService.GetFileByName((items[i].Item as AssetProjection).TenantId, items[i].Item.Image.InternalName);
                    if (file != null)
                    {
                        (items[i].Item as AssetProjection).Image.FileBytes = file.Contents;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the selected visible rows as added and merges every added row's id into the
        /// app-wide list of asset ids.
        /// </summary>
        private async void OnAddToList()
        {
            foreach (PinnableItem<IAssetProjection> add in FilteredItems.Where(n => n.IsSelected))
            {
                add.IsAddedToList = true;
            }

            App.MyListAssetIds = App.MyListAssetIds.Union(FilteredItems.Where(n => n.IsAddedToList).Select(n => (n.Item as AssetProjection).Id)).Distinct().ToArray(); // Doing this to avoid adding duplicates of existing asset ids.
        }

        private void OnCheckUncheck(PinnableItem<IAssetProjection> item)
        {
            item.IsSelected = !item.IsSelected;
            // Counts selections over FilteredItems only, so rows hidden by a filter don't add to
            // the count.
            SelectedItemsCount = FilteredItems.Count(n => n.IsSelected);
        }

        private async Task OnClearFilters()
        {
            // Setting Any already refilters when the option changed; the background call refilters
            // again either way, so FilteredItems is reset to Items even when the option was
            // already Any.
            this.AssetFilterOption = AssetFilterOption.Any;
            await _backgroundProcessingService.Run(async () =>
            {
                FilterByOption(AssetFilterOption);
            }, false);
        }

        private async Task OnFilterCommand()
        {
            // The field editor gets the option list and the command that loads it, so it can fill
            // the list itself when it is empty.
            var fieldTemplateModel = new Components.Field()
            {
                DependentRecords = AssetFilterOptions,
                LoadDependentRecordsCommand = LoadAssetFilterOptionsCommand
            };
            // The editor is given this view model and the name of AssetFilterOption, so a choice
            // made there sets that property and triggers FilterByOption through its setter.
            await App.BackgroundProcessingService.Navigate<Components.FieldDetails>(this,
                nameof(AssetFilterOption), "Filter By", false, false, LoadAssetFilterOptionsCommand, fieldTemplateModel);
        }

        /// <summary>
        /// Pinned mode reloads from the server through Load with pinned criteria, which replaces
        /// Items, so the search results are kept first. Turning it off restores them. Selections
        /// are cleared first so the count below matches the new list.
        /// </summary>
        private async Task OnFiterPinned()
        {
            await App.BackgroundProcessingService.Run(async () =>
            {
                foreach (var item in Items)
                {
                    item.IsSelected = false;
                }

                IsFilterByPinned = !IsFilterByPinned;

                if (IsFilterByPinned)
                {
                    _searchItems = Items;
                    await Load(new AssetSearchCriteria()
                    {
                        IsSearchByPinned = true
                    });
                }
                else
                {
                    Items = FilteredItems = _searchItems;
                }

                SelectedItemsCount = FilteredItems.Count(n => n.IsSelected);
            }, false);
        }

        /// <summary>
        /// Builds a single PDF of the latest certificates for the selected assets, saves it to a
        /// temp file with a unique name and opens it in the file preview. An Unauthorized error
        /// offers a new login instead of an error alert.
        /// </summary>
        private async Task OnGetLastCertificate()
        {
            if (!Items.Any(n => n.IsSelected))
            {
                await App.AlertService.ShowMessage("", "You do not currently have any assets selected. Select one or more assets to perform Mass Actions.");
                return;
            }

            bool isTokenExpired = false;
            await _backgroundProcessingService.Run(async () =>
            {
                try
                {
                    var assetIds = Items.Where(n => n.IsSelected).Select(n => (n.Item as DomainEntity).Id).ToArray();
                    // The offset is minutes from local time to UTC. Example: at UTC-5 GetUtcOffset
                    // is -300 minutes, so 300 is sent; at UTC+2 it sends -120.
                    var reportContents = await _certificateDomainService.GetLastCertByAssets(_currentUser.TenantId, true, (int)-TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMinutes, assetIds);

                    if (reportContents != null && reportContents.Length > 0)
                    {
                        string reportFileName = Path.Combine(App.ApplicationManager.ApplicationTempDirectory, $"{Guid.NewGuid()}.pdf");
                        // The temp folder is created on demand before the file is written.
                        if (!Directory.Exists(App.ApplicationManager.ApplicationTempDirectory))
                        {
                            Directory.CreateDirectory(App.ApplicationManager.ApplicationTempDirectory);
                        }

                        System.IO.File.WriteAllBytes(reportFileName, reportContents);

                        try
                        {
                            await _filePreviewService.Preview(new Uri(reportFileName));
                        }
                        catch (Win32Exception)
                        {
                            // Due to an error on the method, it needed a relative path, Please, do not delete this exception
                            await _filePreviewService.Preview(new Uri(reportFileName, UriKind.Relative));
                        }
                    }
                    else
                    {
                        await App.AlertService.ShowMessage("Generate Latest Cert", "Certificate not found.");
                    }
                }
                catch (Exception ex)
                {
                    // An expired token is detected only by this exact message text; the flag is
                    // set inside the first delegate and read by the second one passed to Run.
                    if (ex.Message == "Unauthorized")
                    {
                        isTokenExpired = true;
                    }
                    else
                    {
                        await App.AlertService.ShowError(ex.Message);
                    }
                }
            }, async () =>
            {
                if (isTokenExpired)
                {
                    if (await App.AlertService.ShowQuestion("Your online login has expired. Do you want procceed and login again to reset the data?", "No", "Yes"))
                    {
                        // The login page opens in offline mode with RegenarateCertAction, so after
                        // a new login the certificate request can run again.
                        await App.BackgroundProcessingService.Navigate<LoginView>(new LoginViewModelMessage()
                        {
                            OfflineMode = true,
                            RefreshTokenAction = RegenarateCertAction
                        });
                    }
                }
            });
        }

        /// <summary>
        /// Loads the full asset in the background, then opens its forms list with the current job
        /// task; asset is captured by both delegates, so the navigation delegate reads the value
        /// the first one set.
        /// </summary>
        private async void OnInspect(IAssetProjection item)
        {
            IAsset asset = null;
            await App.BackgroundProcessingService.Run(async () =>
            {
                asset = await _assetDomainService.GetById((item as AssetProjection).TenantId, (item as AssetProjection).Id, false);
            }, async () =>
            {
                await _backgroundProcessingService.Navigate<AssetFormListView>(asset, MyJobTask);
            });
        }

        private async Task OnLoadAssetFilterOptions()
        {
            // Lists every value of the enum, so the picker always offers all options, CheckedOut
            // included.
            AssetFilterOptions = (AssetFilterOption[])Enum.GetValues(typeof(AssetFilterOption));
        }

        private async Task OnReorder()
        {
            // Checks the reorder permission scope before the selection, so users without the scope
            // get the permission warning even with nothing selected.
            if (!_currentUser.HasScope("create:reorder"))
            {
                await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
                return;
            }

            if (!Items.Any(n => n.IsSelected))
            {
                await App.AlertService.ShowMessage("", "You do not currently have any assets selected. Select one or more assets to perform Mass Actions.");
                return;
            }

            // Sends the selected asset ids together with the current job and job task to the
            // reorder screen.
            var message = new CreateReorderViewMessage(Items.Where(n => n.IsSelected).Select(n => (n.Item as DomainEntity).Id).ToArray(), true, MyJob, MyJobTask, false);
            await App.BackgroundProcessingService.Navigate<CreateReorderView>(message);
        }

        /// <summary>
        /// Searching again means going back to the search screen, where new criteria are entered.
        /// </summary>
        private async Task OnSearch()
        {
            await _backgroundProcessingService.GoBack();
        }

        private async Task OnShare()
        {
            await App.AlertService.ShowMessage("Message", "Coming soon");
        }

        /// <summary>
        /// Opens one row's action panel and closes any other open panel. The old state is saved
        /// first, so tapping an open row closes it instead of reopening it.
        /// </summary>
        private void OnShowItemActions(PinnableItem<IAssetProjection> item)
        {
            bool showingActions = item.IsShowingActions;
            foreach (PinnableItem<IAssetProjection> previousShowing in this.FilteredItems.Where(n => n.IsShowingActions))
            {
                previousShowing.IsShowingActions = false;
            }

            item.IsShowingActions = !showingActions;
            RefreshListViewCommand();
            // Starts the last visual-inspection lookup in the background; that method returns at
            // once unless the panel is now open and still loading.
            Task.Run(() => GetLastVisualInspection(item));
        }

        private void OnSort()
        {
            if (FilteredItems == null || !FilteredItems.Any())
            {
                return;
            }

            // Pinned rows always come first; only the order by Number inside each group flips.
            // Example: numbers 3, 1, 2 with 2 pinned become 2, 3, 1 on the first sort and 2, 1, 3
            // on the next.
            var orderedItems = sortAscending ? FilteredItems.OrderByDescending(x => x.IsPinned).ThenBy(x => x.Item.Number) : FilteredItems.OrderByDescending(x => x.IsPinned).ThenByDescending(x => x.Item.Number);
            sortAscending = !sortAscending;
            FilteredItems = new ObservableCollection<PinnableItem<IAssetProjection>>(orderedItems);
        }

        private async void OnViewDetails(IAssetProjection item)
        {
            await _backgroundProcessingService.Navigate<AssetDetailsView>(item);
        }

        /// <summary>
        /// Records a visual inspection in one step: it gets or creates the in-progress form for the
        /// visual-inspection template, marks it completed now by the current user and saves it.
        /// </summary>
        private async void OnVisualInspection(IAssetProjection asset)
        {
            await App.BackgroundProcessingService.Run(async () =>
            {
                Form startedWork = (Form)await _formDomainService.GetOrCreateInProgress((asset as AssetProjection).TenantId, (asset as AssetProjection).Id, App.MobileAppOptions.VisualInspectionFormTemplateId, null);
                startedWork.SetCompletedDate(DateTime.UtcNow);
                startedWork.SetPerformedBy(_currentUser.Name);
                startedWork.SetStatus(FormStatus.Completed);

                // Fills the inspector and test date fields only when the template has them under
                // these section and field names; if they are missing the form is still saved.
                var inspectedByField = startedWork.GetFieldBySectionNameAndFieldName("Visual Inspection", "Inspected By");
                if (inspectedByField != null)
                {
                    inspectedByField.Value = startedWork.PerformedBy;
                }

                var testedDateField = startedWork.GetFieldBySectionNameAndFieldName("Visual Inspection", "Test Date");
                if (testedDateField != null)
                {
                    testedDateField.Value = startedWork.CompletedDate;
                }

                // The status change is saved with the whole form, so the fields filled above are
                // saved with it.
                await _formDomainService.ChangeStatus(startedWork.TenantId, startedWork.Id, startedWork);
            }, false);
        }

        private async Task UpdateAssetCoordinates(IAssetProjection[] assets)
        {
            // Update assets coordinates, is not necessary if this fails.
            GpsCoordinate gpsCoordinates = null;
            try
            {
                // Location errors are swallowed, so a failed or denied position just skips the
                // update.
                gpsCoordinates = await App.GeolocationService.GetCurrent(_currentSessionService.GetGeolocationAccuracy());
            }
            catch (Exception)
            { }

            if (gpsCoordinates != null && assets.Any())
            {
                var assetIds = assets.Select(n => (n as AssetProjection).Id).ToArray();
                // Writes the one position to every asset in the result in a single call.
                await _assetDomainService.EditProperties(_currentUser.TenantId, new BasicAssetProperties { GpsCoordinate = gpsCoordinates }, assetIds, false);
            }
        }
    }
}
