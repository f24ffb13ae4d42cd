/*
 * Drives a searchable, paged list of form projections. Filter properties are turned into a
 * SearchCriteria by BuildSearchCriteria, and the form domain service returns pages that
 * InternalSearch uses to replace Data and OnSearchMore appends to it. Searches by barcode and by
 * chip id take their own path: they add matches to the same Data, then stamp the matched assets
 * with the device's current GPS position in the background. Load has to run first, because the
 * first criteria build reads the user's saved default owner, location and sub-location filters.
 * The view receives results through the declared events, and every service call uses the proxy
 * selected by the session's connected-services setting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Mobile.Barcode;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Services;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.Model.Users;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;

namespace PribeVio.TESSALink.ViewModels.Forms.FormList
{
    /// <summary>
    /// Data, CanSearch and SearchCommand are inherited from the ListViewModel&lt;FormProjection&gt;
    /// base, and OnClear, OnDelete, OnRefresh and OnSearch override its hooks.
    /// </summary>
    public class FormListViewModel : ListViewModel<FormProjection>, IFormListViewModel
    {
        public event Action DataLoaded;
        public event Action<string> NavigateToWorkflowDetails;
        public event Action RefreshRequested;
        public event Action ScanBarcode;
        public event Action ScanChip;
        /// <summary>
        /// The picker events are Funcs because the view model awaits the user's choice.
        /// SelectLocation receives the current location id first and the owner id second, as
        /// OnSelectLocation passes them.
        /// </summary>
        public event Func<Task<Tag[]>> SelectCategory;
        public event Func<string, string, Task<Location>> SelectLocation;
        public event Action<ObservableCollection<Form>> ShowMassActionModal;

        private readonly IAlertService _alertService;
        private readonly IBarcodeReaderService _barcodeReaderService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly IGeolocationService _gpsCoordinatesService;
        private readonly INotificationService _notificationService;
        private readonly ITranslationService _translationService;

        private bool _canSelectLocation;
        private IdNameValueObject _context;
        private FormListActions _currentAction;
        private ISearchCriteria<FormProjection> _currentSearchCriteria;
        private string _custPOSearchCriteria;
        private string _descriptionSearchCriteria;
        private FormStatus? _formStatusSearchCriteria;
        private ObservableCollection<IdNameValueObject> _formTemplates;
        private IdNameValueObject _formTemplateSearchCriteria;
        private DateTime? _fromCompletedDateSearchCriteria;
        private bool _hasProtectedAssets;
        private bool _hasSelectedItems;
        private bool _includeSubLocationsSearchCriteria;
        private bool _isAssetNumberExactMatch;
        private bool _isCustomerPONumberExactMatch;
        /// <summary>
        /// Guards OnSearchMore against re-entry, so a second trigger while a page is loading is
        /// ignored rather than requesting the same page twice.
        /// </summary>
        private bool _isLoadingMore;
        private bool _isOrderNumberExactMatch;
        private bool _isSerialNumberExactMatch;
        private ILoadingService _loadingService;
        private ObservableCollection<ILocation> _locations;
        private IdNameValueObject _locationSearchCriteria;
        private string _modelSearchCriteria;
        private string _numberSearchCriteria;
        private string _orderNumberSearchCriteria;
        private ObservableCollection<IdNameValueObject> _owners;
        private IdNameValueObject _ownerSearchCriteria;
        private string _performedBySearchCriteria;
        /// <summary>
        /// Holds a full Form, while the list itself holds FormProjection rows.
        /// </summary>
        private Form _selectedItem;
        /// <summary>
        /// Lazily created by the SelectedItems getter, so setting it to null (as OnClear does) just
        /// means a fresh empty collection on next read.
        /// </summary>
        private ObservableCollection<FormProjection> _selectedItems;
        private string _serialNumberSearchCriteria;
        private bool _showTotalCount;
        private ObservableCollection<TenantIdNameValueObject> _tagSearchCriteria;
        private DateTime? _toCompletedDateSearchCriteria;
        private int? _totalCount;
        private bool _totalCountLoading;
        /// <summary>
        /// Cached after the first BuildSearchCriteria call. While it is null, the next build also
        /// applies the user's saved default filters, so those defaults are applied only once per
        /// instance.
        /// </summary>
        private User _user;
        private SearchCriteriaOperation _assetNumberOperation = SearchCriteriaOperation.Contains;
        private bool _canGetTotalCount = true;
        private SearchCriteriaOperation _customerPONumberOperation = SearchCriteriaOperation.Contains;
        /// <summary>
        /// True means the next barcode or chip result should clear Data before adding rows. The
        /// scan paths set it to false so that repeated scans accumulate, and InternalSearch and
        /// OnSearchMore set it back to true.
        /// </summary>
        private bool _isSearching = true;
        private SearchCriteriaOperation _orderNumberOperation = SearchCriteriaOperation.Contains;
        /// <summary>
        /// Page size for every query and the modulus in CanLoadMoreItems. It starts at 50 and
        /// SetUserPreferences may replace it, so it must stay nonzero or the modulo there throws.
        /// </summary>
        private int _pageSize = 50;
        private SearchCriteriaOperation _serialNumberOperation = SearchCriteriaOperation.Contains;
        /// <summary>
        /// When true, OnSearch leaves CanSearch false after a search; when false, CanSearch stays
        /// true.
        /// </summary>
        private bool _togglePanelOnSearch = true;

        /// <summary>
        /// currentUser goes straight to the base class, while every other dependency is checked
        /// here.
        /// </summary>
        public FormListViewModel(ICurrentUser currentUser, IAlertService alertService, IBarcodeReaderService barcodeReaderService, ICurrentSessionService currentSessionService, IDomainServiceProxy domainServiceProxy, IExceptionHandlerService exceptionHandlerService, IGeolocationService gpsCoordinatesService, ILoadingService loadingService, INotificationService notificationService, ITranslationService translationService) : base(currentUser)
        {
            // Each event starts as a no-op so the class can raise it directly without a null
            // check, even when the view has not subscribed.
            DataLoaded = () => { };
            NavigateToWorkflowDetails = e => { };
            RefreshRequested = () => { };
            ScanBarcode = () => { };
            ScanChip = () => { };
            // The default pickers return a null result, which the select handlers treat as cancelled.
            SelectCategory = () => Task.FromResult<Tag[]>(null);
            SelectLocation = (location, s) => Task.FromResult<Location>(null);
            ShowMassActionModal = e => { };

            // A missing dependency fails construction with a TESSALinkException carrying the
            // parameter name, instead of failing later at first use.
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _barcodeReaderService = barcodeReaderService ?? throw new TESSALinkException(nameof(barcodeReaderService));
            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));
            _gpsCoordinatesService = gpsCoordinatesService ?? throw new TESSALinkException(nameof(gpsCoordinatesService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _notificationService = notificationService ?? throw new TESSALinkException(nameof(notificationService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));

            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));

            // RelayCommand runs async void handlers without awaiting them, while RelayCommandAsync
            // wraps methods that return a Task.
            SearchCommand = new RelayCommand(OnSearch);
            SearchCountCommand = new RelayCommandAsync(OnSearchCount);
            // Load-more is enabled only while CanLoadMoreItems holds, meaning the last fetch may
            // have filled a whole page.
            SearchMoreCommand = new RelayCommand(OnSearchMore, CanLoadMoreItems);
            SearchByAssetNumberOrSerialNumberCommand = new RelayCommand(OnSearchByAssetNumberOrSerialNumber);
            OrderPoMassActionCommand = new RelayCommandAsync(OrderPOMassAction);
            ClearStatusCommand = new RelayCommand(OnClearStatus);
            ClearCustomerCommand = new RelayCommand(OnClearCustomer);
            ScanBarcodeCommand = new RelayCommand(OnScanBarcode);
            ScanChipCommand = new RelayCommand(OnScanChip);
            SelectCategoryCommand = new RelayCommand(OnSelectCategory);
            SelectLocationCommand = new RelayCommand(OnSelectLocation);
            DeleteTagCommand = new RelayCommand<TenantIdNameValueObject>(OnDeleteTag);
            ClearOwnerCommand = new RelayCommand(OnClearOwner);
            ClearLocationCommand = new RelayCommand(OnClearLocation);
            ClearFormTemplateCommand = new RelayCommand(OnClearFormTemplate);
            ClearFormStatusCommand = new RelayCommand(OnClearFormStatus);
            ClearTagsCommand = new RelayCommand(OnClearTags);
            LoadLocationsCommand = new RelayCommand(LoadLocations);
            WorkflowDetailsCommand = new RelayCommand<FormProjection>(OnWorkflowDetails);
            RefreshCommand = new RelayCommand(OnRefresh);
            MoreActionsCommand = new RelayCommand(OnMoreActions);

            // Searching is allowed from the start, before Load has finished.
            CanSearch = true;
        }

        public SearchCriteriaOperation AssetNumberOperation
        {
            get { return _assetNumberOperation; }
            set { SetProperty(ref _assetNumberOperation, value); }
        }

        /// <summary>
        /// Both permission flags are evaluated on each read through HasPermission, using the
        /// permission strings shown.
        /// </summary>
        public bool CanCreateNew => HasPermission("create:form");

        public bool CanDelete => HasPermission("delete:form");

        public bool CanGetTotalCount
        {
            get { return _canGetTotalCount; }
            set { SetProperty(ref _canGetTotalCount, value); }
        }

        public bool CanSelectLocation
        {
            get { return _canSelectLocation; }
            set { SetProperty(ref _canSelectLocation, value); }
        }

        public RelayCommand ClearCustomerCommand { get; set; }
        public RelayCommand ClearFormStatusCommand { get; set; }
        public RelayCommand ClearFormTemplateCommand { get; set; }
        public RelayCommand ClearLocationCommand { get; protected set; }
        public RelayCommand ClearOwnerCommand { get; protected set; }
        public RelayCommand ClearStatusCommand { get; protected set; }
        public RelayCommand ClearTagsCommand { get; set; }

        public IdNameValueObject Context
        {
            get { return _context; }
            set { SetProperty(ref _context, value); }
        }

        /// <summary>
        /// Context tenants and Tags are read from MainContents.MainContentsViewModel, so they are
        /// shared with that view model rather than owned here.
        /// </summary>
        public ObservableCollection<IdNameValueObject> ContextTenants => MainContents.MainContentsViewModel.Context;

        public FormListActions CurrentAction
        {
            get { return _currentAction; }
            set { SetProperty(ref _currentAction, value); }
        }

        public SearchCriteriaOperation CustomerPONumberOperation
        {
            get { return _customerPONumberOperation; }
            set { SetProperty(ref _customerPONumberOperation, value); }
        }

        public string CustPOSearchCriteria
        {
            get { return _custPOSearchCriteria; }
            set
            {
                SetProperty(ref _custPOSearchCriteria, value);
                // Each criteria setter that calls RaiseCanExecuteChanged makes bound controls
                // re-query whether SearchCommand can run after the value changes.
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand<TenantIdNameValueObject> DeleteTagCommand { get; set; }

        public string DescriptionSearchCriteria
        {
            get { return _descriptionSearchCriteria; }
            set
            {
                SetProperty(ref _descriptionSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Statuses are sorted by their name text, not by numeric enum value, and the array is
        /// rebuilt on every read.
        /// </summary>
        public FormStatus[] FormStatuses => ((FormStatus[])Enum.GetValues(typeof(FormStatus))).OrderBy(x => $"{x}").ToArray();

        public FormStatus? FormStatusSearchCriteria
        {
            get { return _formStatusSearchCriteria; }
            set
            {
                SetProperty(ref _formStatusSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<IdNameValueObject> FormTemplates
        {
            get { return _formTemplates; }
            set { SetProperty(ref _formTemplates, value); }
        }

        public IdNameValueObject FormTemplateSearchCriteria
        {
            get { return _formTemplateSearchCriteria; }
            set
            {
                SetProperty(ref _formTemplateSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public DateTime? FromCompletedDateSearchCriteria
        {
            get { return _fromCompletedDateSearchCriteria; }
            set
            {
                SetProperty(ref _fromCompletedDateSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public bool HasProtectedAssets
        {
            get { return _hasProtectedAssets; }
            set { SetProperty(ref _hasProtectedAssets, value); }
        }

        public bool HasSelectedItems
        {
            get { return _hasSelectedItems; }
            set { SetProperty(ref _hasSelectedItems, value); }
        }

        public bool IncludeSubLocationsSearchCriteria
        {
            get { return _includeSubLocationsSearchCriteria; }
            set { SetProperty(ref _includeSubLocationsSearchCriteria, value); }
        }

        public bool IsAssetNumberExactMatch
        {
            get { return _isAssetNumberExactMatch; }
            set { SetProperty(ref _isAssetNumberExactMatch, value); }
        }

        public bool IsCustomerPONumberExactMatch
        {
            get { return _isCustomerPONumberExactMatch; }
            set { SetProperty(ref _isCustomerPONumberExactMatch, value); }
        }

        public bool IsOrderNumberExactMatch
        {
            get { return _isOrderNumberExactMatch; }
            set { SetProperty(ref _isOrderNumberExactMatch, value); }
        }

        public bool IsSearching
        {
            get { return _isSearching; }
            set { SetProperty(ref _isSearching, value); }
        }

        public bool IsSerialNumberExactMatch
        {
            get { return _isSerialNumberExactMatch; }
            set { SetProperty(ref _isSerialNumberExactMatch, value); }
        }

        public RelayCommand LoadLocationsCommand { get; set; }

        public ObservableCollection<ILocation> Locations
        {
            get { return _locations; }
            set { SetProperty(ref _locations, value); }
        }

        public IdNameValueObject LocationSearchCriteria
        {
            get { return _locationSearchCriteria; }
            set
            {
                SetProperty(ref _locationSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Unlike most other criteria, this setter does not refresh SearchCommand. The value is
        /// used only by OnSearchByAssetNumberOrSerialNumber, never by BuildSearchCriteria.
        /// </summary>
        public string ModelSearchCriteria
        {
            get { return _modelSearchCriteria; }
            set { SetProperty(ref _modelSearchCriteria, value); }
        }

        public RelayCommand MoreActionsCommand { get; protected set; }

        public bool NeedsRefresh { get; set; } = false;

        public string NumberSearchCriteria
        {
            get { return _numberSearchCriteria; }
            set
            {
                SetProperty(ref _numberSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public SearchCriteriaOperation OrderNumberOperation
        {
            get { return _orderNumberOperation; }
            set { SetProperty(ref _orderNumberOperation, value); }
        }

        public string OrderNumberSearchCriteria
        {
            get { return _orderNumberSearchCriteria; }
            set
            {
                SetProperty(ref _orderNumberSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommandAsync OrderPoMassActionCommand { get; set; }

        public ObservableCollection<IdNameValueObject> Owners
        {
            get { return _owners; }
            set { SetProperty(ref _owners, value); }
        }

        public IdNameValueObject OwnerSearchCriteria
        {
            get { return _ownerSearchCriteria; }
            set
            {
                // Changing the owner always invalidates the location choice, because locations
                // belong to an owner.
                SetProperty(ref _ownerSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();

                Locations = null;
                LocationSearchCriteria = null;

                // Location picking is enabled only while an owner is selected. Clearing the owner
                // leaves Locations null and disables picking.
                CanSelectLocation = _ownerSearchCriteria != null;

                if (CanSelectLocation)
                {
                    try
                    {
                        // The setter cannot await, so it blocks on Result until the owner's
                        // locations arrive. Result wraps failures in an AggregateException, which
                        // is why the handler below reports the inner exception when there is one.
                        ILocation[] locations = Task.Run(async () => await _domainServiceProxy.GetServiceProxy<ILocationDomainService>(_currentSessionService.GetUseConnectedServices()).GetAll(OwnerSearchCriteria.Id)).Result;
                        // Locations are sorted by name for display, for example "Bay 2" before
                        // "Yard".
                        Locations = new ObservableCollection<ILocation>(locations.OrderBy(x => x.Name));
                    }
                    catch (Exception ex)
                    {
                        // No locations are offered for an owner whose locations could not be loaded.
                        Locations = new ObservableCollection<ILocation>();
                        // The error handler's task is discarded, because a setter cannot await it.
                        _ = _exceptionHandlerService.HandleError(ex.InnerException ?? ex);
                    }
                }
            }
        }

        public string PerformedBySearchCriteria
        {
            get { return _performedBySearchCriteria; }
            set
            {
                SetProperty(ref _performedBySearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand ScanBarcodeCommand { get; protected set; }
        public RelayCommand ScanChipCommand { get; protected set; }
        public RelayCommand SearchByAssetNumberOrSerialNumberCommand { get; protected set; }
        public RelayCommandAsync SearchCountCommand { get; protected set; }

        public RelayCommand SearchMoreCommand { get; protected set; }
        public RelayCommand SelectCategoryCommand { get; set; }
        /// <summary>
        /// A plain auto-property without change notification; OnClearCustomer only nulls it, and no
        /// query in this class reads it.
        /// </summary>
        public Tenant SelectedCustomer { get; set; }

        public Form SelectedItem
        {
            get { return _selectedItem; }
            set { SetProperty(ref _selectedItem, value); }
        }

        public ObservableCollection<FormProjection> SelectedItems
        {
            // Lazy creation means callers always get a collection, never null, even after OnClear
            // resets the field.
            get { return _selectedItems ?? (_selectedItems = new ObservableCollection<FormProjection>()); }
            set { SetProperty(ref _selectedItems, value); }
        }

        public RelayCommand SelectLocationCommand { get; set; }

        public SearchCriteriaOperation SerialNumberOperation
        {
            get { return _serialNumberOperation; }
            set { SetProperty(ref _serialNumberOperation, value); }
        }

        public string SerialNumberSearchCriteria
        {
            get { return _serialNumberSearchCriteria; }
            set
            {
                SetProperty(ref _serialNumberSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public bool ShowContext
        {
            get
            {
                // A null ContextTenants makes the lifted comparison false. The context picker
                // shows only with two or more tenants, so one tenant gives false.
                return ContextTenants?.Count > 1;
            }
        }

        public bool ShowTotalCount
        {
            get { return _showTotalCount; }
            set { SetProperty(ref _showTotalCount, value); }
        }

        /// <summary>
        /// Tags reads the shared collection from MainContents.MainContentsViewModel, which
        /// LoadDependentRecords fills when it is empty.
        /// </summary>
        public ObservableCollection<TenantIdNameValueObject> Tags => MainContents.MainContentsViewModel.Tags;

        public ObservableCollection<TenantIdNameValueObject> TagSearchCriteria
        {
            // Like SelectedItems, the getter never returns null, even after OnClearTags or
            // OnDeleteTag store null.
            get { return _tagSearchCriteria ?? (_tagSearchCriteria = new ObservableCollection<TenantIdNameValueObject>()); }
            set
            {
                SetProperty(ref _tagSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public DateTime? ToCompletedDateSearchCriteria
        {
            get { return _toCompletedDateSearchCriteria; }
            set
            {
                SetProperty(ref _toCompletedDateSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public bool TogglePanelOnSearch
        {
            get { return _togglePanelOnSearch; }
            set { SetProperty(ref _togglePanelOnSearch, value); }
        }

        public int? TotalCount
        {
            get { return _totalCount; }
            set
            {
                SetProperty(ref _totalCount, value);
                // Having a count disables the count command and shows the count; clearing it
                // re-enables the command. For example, TotalCount = 120 gives CanGetTotalCount
                // false and ShowTotalCount true.
                CanGetTotalCount = !value.HasValue;
                ShowTotalCount = value.HasValue;
            }
        }

        public bool TotalCountLoading
        {
            get { return _totalCountLoading; }
            set
            {
                SetProperty(ref _totalCountLoading, value);
                // Used together with TotalCount in OnSearchCount. Setting loading to true gives
                // CanGetTotalCount false and ShowTotalCount false. When loading ends after a count
                // of 120, CanGetTotalCount stays false and ShowTotalCount becomes true. When
                // loading ends after a failure, TotalCount is null, so CanGetTotalCount becomes
                // true and ShowTotalCount true.
                CanGetTotalCount = !value && !TotalCount.HasValue;
                ShowTotalCount = !value;
            }
        }

        public RelayCommand<FormProjection> WorkflowDetailsCommand { get; set; }

        /// <summary>
        /// Always checks under the signed-in user's tenant, not the selected Context. It returns
        /// true when the service reports at least one asset for the given ids.
        /// </summary>
        public async Task<bool> CheckProtectedAssets(string[] assetIds)
        {
            IAsset[] assets = await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).CheckProtectedAssetsByIds(CurrentUser.TenantId, assetIds);
            return assets.Any();
        }

        public void ClearLocation()
        {
            LocationSearchCriteria = null;
        }

        /// <summary>
        /// True when any filter that CheckSearchProperties looks at is set. The completed-date
        /// range and the sub-location flag are not part of that check.
        /// </summary>
        public bool HasSearchCriteria()
        {
            return CheckSearchProperties();
        }

        /// <summary>
        /// async void, so callers cannot await it. DataLoaded is the signal that loading has
        /// finished, and CurrentAction decides how much extra work runs.
        /// </summary>
        public async void Load()
        {
            await LoadOwners();
            // The built criteria are discarded here. The call is made for its first-run side
            // effect, which loads the user and applies the saved default owner, location and
            // sub-location filters. It runs after LoadOwners so the owner list exists when the
            // default owner is set.
            await BuildSearchCriteria();

            switch (CurrentAction)
            {
                case FormListActions.LoadDependentRecords:
                    await _loadingService.ShowLoadingPopup(_translationService.Translate("Forms"));

                    if (ContextTenants != null && ContextTenants.Any())
                    {
                        // Context is set only if the signed-in tenant appears in the shared
                        // context list; otherwise it stays as it was, and queries fall back to
                        // CurrentUser.TenantId.
                        var context = ContextTenants.FirstOrDefault(x => x.Id == CurrentUser.TenantId);
                        if (context != null)
                        {
                            Context = IdNameValueObject.CreateNew(CurrentUser.TenantId, context.Name);
                        }
                    }

                    await LoadDependentRecords();

                    // The popup is shown before the dependent records load and hidden after, so
                    // the user sees one busy indicator for the whole step.
                    CanSearch = true;
                    await _loadingService.HideLoadingPopup();
                    break;
                // Scanning actions need no extra loading here; their results arrive through
                // SearchByBarcode or SearchByTag.
                case FormListActions.ScanningBarcode:
                    break;
                case FormListActions.ScanningChip:
                    break;
            }

            // The action is reset after every Load, so the next Load does nothing extra unless a
            // caller sets CurrentAction again.
            CurrentAction = FormListActions.None;
            DataLoaded();
        }

        /// <summary>
        /// Async counterpart of the loading done in the OwnerSearchCriteria setter, and it clears
        /// the selected location first. Without an owner it leaves an empty list rather than null.
        /// </summary>
        public async void LoadLocations()
        {
            LocationSearchCriteria = null;

            if (OwnerSearchCriteria == null)
            {
                Locations = new ObservableCollection<ILocation>();
            }
            else
            {
                // Unlike the setter, this path has no try/catch, so a failed load leaves Locations
                // unchanged.
                ILocation[] locations = await _domainServiceProxy.GetServiceProxy<ILocationDomainService>(_currentSessionService.GetUseConnectedServices()).GetAll(OwnerSearchCriteria?.Id);
                Locations = new ObservableCollection<ILocation>(locations.OrderBy(x => x.Name));
            }
        }

        public async Task LoadOwners()
        {
            try
            {
                await _loadingService.ShowLoadingPopup();

                // The selected Context tenant takes priority; without one, owners are searched
                // under the signed-in user's tenant.
                string currentTenantId = Context != null ? Context.Id : CurrentUser.TenantId;
                // An empty SearchCriteria<Tenant> asks for all customers of that tenant.
                ITenant[] owners = await _domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices()).SearchCustomers(currentTenantId, new SearchCriteria<Tenant>());
                
                // Each owner becomes an id plus its corporate contact name, sorted by that name,
                // which is what the owner picker and OwnerSearchCriteria hold.
                Owners = new ObservableCollection<IdNameValueObject>(owners.Select(x => IdNameValueObject.CreateNew(x.Id, x.CorporateContact.Name)).OrderBy(x => x.Name).ToArray());
                
                await _loadingService.HideLoadingPopup();
            }
            catch (Exception ex)
            {
                // The popup is hidden before the error is reported, so the error is not shown
                // under the busy indicator.
                await _loadingService.HideLoadingPopup();
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        public void OnClearLocation()
        {
            LocationSearchCriteria = null;
        }

        public void OnClearOwner()
        {
            OwnerSearchCriteria = null;
        }

        public void OnClearStatus()
        {
            FormStatusSearchCriteria = null;
        }

        /// <summary>
        /// Both refresh paths rerun the current filters through InternalSearch, starting again from
        /// page 1.
        /// </summary>
        public void Refresh()
        {
            OnRefresh();
        }

        /// <summary>
        /// Only raises RefreshRequested for the view; it does not search by itself.
        /// </summary>
        public void RequestRefresh()
        {
            RefreshRequested();
        }

        /// <summary>
        /// Only ever adds rows. Rows from earlier scans stay, unless a regular search has run
        /// since, as tracked by _isSearching.
        /// </summary>
        public async void SearchByBarcode(string barcode)
        {
            await _loadingService.ShowLoadingPopup(_translationService.Translate("Forms"));

            try
            {
                // An empty barcode exits without querying, but the finally block still runs, so
                // CanSearch still ends false.
                if (string.IsNullOrEmpty(barcode))
                {
                    await _loadingService.HideLoadingPopup();
                    return;
                }

                Data ??= new ObservableCollection<FormProjection>();
                // The first scan after a regular search or load-more clears the list. Later scans
                // keep adding: for example, two scans of different barcodes leave the rows of
                // both.
                if (_isSearching)
                {
                    _isSearching = false;
                    Data.Clear();
                }

                // Replaces the criteria that OnSearchMore continues from, so loading more after a
                // scan pages through the exact-barcode query.
                _currentSearchCriteria = new SearchCriteria<FormProjection>();
                _currentSearchCriteria.AddItem("asset.barcode", SearchCriteriaOperation.Equal, barcode);
                _currentSearchCriteria.PageNumber = 1;
                _currentSearchCriteria.PageSize = _pageSize;
                IFormProjection[] forms = await _domainServiceProxy.GetServiceProxy<IFormDomainService>(_currentSessionService.GetUseConnectedServices()).Project(Context != null ? Context.Id : CurrentUser.TenantId, _currentSearchCriteria);
                if (forms.Length > 0)
                {
                    foreach (var form in forms)
                    {
                        // Skips rows already listed by Id, so scanning the same barcode twice adds
                        // nothing the second time.
                        if (!Data.Any(x => x.Id == form.Id))
                        {
                            Data.Add((FormProjection)form);
                        }
                    }
                }

                // Updating coordinates runs in the background without being awaited, so the list
                // and popup do not wait for GPS or asset updates.
                Task.Run(() => UpdateAssetCoordinates(forms));

                await _loadingService.HideLoadingPopup();
            }
            catch (Exception ex)
            {
                await _loadingService.HideLoadingPopup();
                await _exceptionHandlerService.HandleError(ex);
            }
            finally
            {
                // Runs on success, failure and the empty-barcode return alike, disabling search
                // and hiding the popup again after the try or catch block has already hidden it.
                CanSearch = false;
                await _loadingService.HideLoadingPopup();
            }
        }
        /// <summary>
        /// Searches by chip id rather than barcode. Any number of chip ids can be passed, and
        /// matches are added to Data the same way as for barcodes.
        /// </summary>
        public async void SearchByTag(params string[] tag)
        {
            Data ??= new ObservableCollection<FormProjection>();
            if (_isSearching)
            {
                _isSearching = false;
                Data.Clear();
            }

            SearchCriteria<Asset> searchCriteria = new SearchCriteria<Asset>();
            // In matches any of the given chip ids, and IsNotNull also excludes assets with no
            // chip.
            searchCriteria.AddItem("chipId", SearchCriteriaOperation.In, tag);
            searchCriteria.AddItem("chipId", SearchCriteriaOperation.IsNotNull);

            // Retrieve the collection of assets.
            IAsset[] assets = await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).Search(Context != null ? Context.Id : CurrentUser.TenantId, searchCriteria);
            if (assets != null && assets.Any())
            {
                // Fetches the forms for every matched asset in one call. The closing true is
                // passed straight to GetByAssetIds.
                IForm[] forms = await _domainServiceProxy.GetServiceProxy<IFormDomainService>(_currentSessionService.GetUseConnectedServices()).GetByAssetIds(Context != null ? Context.Id : CurrentUser.TenantId, assets.Select(x => x.Id).ToArray(), true);
                if (forms.Length > 0)
                {
                    foreach (var form in forms)
                    {
                        if (!Data.Any(x => x.Id == form.Id))
                        {
                            Data.Add((FormProjection)form);
                        }
                    }
                }

                // Coordinates are stamped onto the matched assets directly in the background, with
                // no second asset lookup as the barcode path makes.
                Task.Run(async () => await UpdateAssetCoordinates(assets));
            }

            // Search is disabled even when no asset matched.
            CanSearch = false;
        }

        /// <summary>
        /// Must run before searches for the saved page size to apply. If no preferences are
        /// returned, the current page size is kept.
        /// </summary>
        public async Task SetUserPreferences()
        {
            IUserPreferences userPreferences = await _domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>(_currentSessionService.GetUseConnectedServices()).GetPreferences();
            if (userPreferences != null)
            {
                _pageSize = userPreferences.MaximumFetchedRecords;
            }
        }

        /// <summary>
        /// Resets filters, selection and count display, but leaves Data as it is until the next
        /// search.
        /// </summary>
        protected override async void OnClear()
        {
            await _loadingService.ShowLoadingPopup(_translationService.Translate("Forms"));

            ClearSearchCriteria();
            SelectedItem = null;
            HasSelectedItems = false;
            // Sets the field directly, so no change notification fires. The SelectedItems getter
            // then lazily hands out a new empty collection.
            _selectedItems = null;
            CanGetTotalCount = true;
            ShowTotalCount = false;

            await _loadingService.HideLoadingPopup();
        }

        protected override async void OnDelete(FormProjection form)
        {
            // Does nothing unless the user confirms.
            if (!await _alertService.ShowYesNoQuestion(_translationService.Translate("Areyousureyouwanttodeletethisentry")))
            {
                return;
            }

            await _loadingService.ShowLoadingPopup(_translationService.Translate("Forms"));

            try
            {
                // Deletes under the form's own TenantId, not the selected Context.
                await _domainServiceProxy.GetServiceProxy<IFormDomainService>(_currentSessionService.GetUseConnectedServices()).RemoveById(form.TenantId, form.Id);
            }
            catch (Exception ex)
            {
                // On failure the list is not refreshed and no success message is shown.
                await _loadingService.HideLoadingPopup();
                await _exceptionHandlerService.HandleError(ex);
                return;
            }

            // The list is reloaded from page 1 with the current filters, so the deleted row
            // disappears and any loaded extra pages are dropped. InternalSearch shows and hides
            // its own popup, so this method hides it once more afterwards.
            await InternalSearch();

            await _loadingService.HideLoadingPopup();
            await _alertService.ShowSuccess(_translationService.Translate("Entrydeletedsuccessfully"));
        }

        protected override async void OnRefresh()
        {
            await InternalSearch();
        }

        protected override async void OnSearch()
        {
            // A new search invalidates any count shown, so the count command becomes available
            // again.
            CanGetTotalCount = true;
            ShowTotalCount = false;

            await InternalSearch();

            // Runs after the search finishes: with TogglePanelOnSearch true, CanSearch ends false;
            // otherwise it stays true.
            CanSearch = !TogglePanelOnSearch;
        }

        /// <summary>
        /// Runs two prefix searches with the same text, one on asset number and one on serial
        /// number, then merges the results into a replaced Data.
        /// </summary>
        protected async void OnSearchByAssetNumberOrSerialNumber()
        {
            try
            {
                await _loadingService.ShowLoadingPopup(_translationService.Translate("Forms"));

                IFormProjection[] formsByAssetNumber = Array.Empty<IFormProjection>();
                IFormProjection[] formsBySerialNumber = Array.Empty<IFormProjection>();

                // With no text both arrays stay empty, so Data is replaced by an empty list.
                if (!string.IsNullOrEmpty(_modelSearchCriteria))
                {
                    _currentSearchCriteria = new SearchCriteria<FormProjection>();
                    _currentSearchCriteria.PageNumber = 1;
                    _currentSearchCriteria.PageSize = _pageSize;
                    var searchCriteriaItemByAssetNumber = SearchCriteriaItem<FormProjection>.CreateNew("asset.number", SearchCriteriaOperation.StartsWith, _modelSearchCriteria, null, SearchCriteriaCondition.Or, true);
                    _currentSearchCriteria.AddItem(searchCriteriaItemByAssetNumber);
                    formsByAssetNumber = await _domainServiceProxy.GetServiceProxy<IFormDomainService>(_currentSessionService.GetUseConnectedServices()).Project(Context != null ? Context.Id : CurrentUser.TenantId, _currentSearchCriteria);

                    // The serial-number criteria overwrite the asset-number ones, so a later
                    // load-more continues only the serial-number query.
                    _currentSearchCriteria = new SearchCriteria<FormProjection>();
                    _currentSearchCriteria.PageNumber = 1;
                    _currentSearchCriteria.PageSize = _pageSize;
                    var searchCriteriaItemBySerialNumber = SearchCriteriaItem<FormProjection>.CreateNew("asset.serialNumber", SearchCriteriaOperation.StartsWith, _modelSearchCriteria, null, SearchCriteriaCondition.Or, true);
                    _currentSearchCriteria.AddItem(searchCriteriaItemBySerialNumber);
                    formsBySerialNumber = await _domainServiceProxy.GetServiceProxy<IFormDomainService>(_currentSessionService.GetUseConnectedServices()).Project(Context != null ? Context.Id : CurrentUser.TenantId, _currentSearchCriteria);
                }

                // Union drops forms that compare equal under the projection type's default
                // equality, and keeps first-seen order before the sort below.
                IEnumerable<IFormProjection> formResult = formsByAssetNumber.Union(formsBySerialNumber);

                // Newest-modified forms come first, matching the order InternalSearch uses.
                Data = new ObservableCollection<FormProjection>(formResult.OrderByDescending(x => x.ModifiedDate).ToArray().Cast<FormProjection>());
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
            finally
            {
                await _loadingService.HideLoadingPopup();
            }
        }

        /// <summary>
        /// Counts forms for the filters currently in the fields, built fresh, not for the criteria
        /// of the last search.
        /// </summary>
        protected async Task OnSearchCount()
        {
            try
            {
                await _loadingService.ShowLoadingPopup();

                TotalCountLoading = true;
                // TotalCountLoading is set before TotalCount is cleared; the traces on those
                // properties show the flags each step leaves.
                TotalCount = null;

                var criteria = await BuildSearchCriteria();
                // Uses the same Context-or-user tenant choice as the list queries, so the count
                // covers the same rows.
                int count = await _domainServiceProxy.GetServiceProxy<IFormDomainService>(_currentSessionService.GetUseConnectedServices()).SearchCount(Context != null ? Context.Id : CurrentUser.TenantId, criteria);
                TotalCount = count;
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
            finally
            {
                await _loadingService.HideLoadingPopup();
                // Loading ends last, in the finally block, so the flags settle the same way after
                // success or failure.
                TotalCountLoading = false;
            }
        }
        protected async void OnSearchMore()
        {
            // Ignores the call while a page is already loading.
            if (_isLoadingMore)
            {
                return;
            }

            try
            {
                _isLoadingMore = true;
                await _loadingService.ShowLoadingPopup(_translationService.Translate("Forms"));

                // Marks list mode, so a later barcode or chip scan clears these rows before adding
                // its own.
                _isSearching = true;
                _currentSearchCriteria.PageSize = _pageSize;
                // The next page follows from how many rows are loaded. With 100 rows and page size
                // 50 it asks for page 3, and with 120 rows integer division gives page 3 as well.
                _currentSearchCriteria.PageNumber = Data?.Count / _currentSearchCriteria.PageSize + 1;

                IEnumerable<IFormProjection> result = await _domainServiceProxy.GetServiceProxy<IFormDomainService>(_currentSessionService.GetUseConnectedServices()).Project(Context != null ? Context.Id : CurrentUser.TenantId, _currentSearchCriteria);
                // Each new page is sorted on its own by modified date and appended, so order is
                // newest-first within a page rather than across the whole list.
                new ObservableCollection<FormProjection>(result.OrderByDescending(x => x.ModifiedDate).ToArray().Cast<FormProjection>())
                    .ToList()
                    .ForEach(Data.Add);

                // DataLoaded is raised after the rows are appended, and search is disabled just as
                // after a scan.
                DataLoaded();
                CanSearch = false;

                await _loadingService.HideLoadingPopup();
                _isLoadingMore = false;
            }
            catch (Exception ex)
            {
                await _loadingService.HideLoadingPopup();
                // The re-entry flag is reset on failure too, otherwise load-more would stay
                // blocked for good.
                _isLoadingMore = false;
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        /// <summary>
        /// Builds criteria from the current field values, one criteria item per filter that is set,
        /// and adds nothing for empty strings or null selections. On its first call it also loads
        /// the user and applies their saved default filters.
        /// </summary>
        private async Task<ISearchCriteria<FormProjection>> BuildSearchCriteria()
        {
            // Looks the user up by tenant and email only while no user is cached.
            var user = _user ?? await _domainServiceProxy.GetServiceProxy<IUserDomainService>(_currentSessionService.GetUseConnectedServices()).GetByEmail(CurrentUser.TenantId, CurrentUser.Email);
            if (_user == null)
            {
                _user = (User)user;
                if (_user?.Preferences != null)
                {
                    // Preferences are id/name pairs: the id names the setting and the name holds
                    // its value, here an owner id.
                    var defaultOwnerFilter = _user.Preferences.Where(x => x.Id == "DefaultOwnerFilter").FirstOrDefault();

                    if (defaultOwnerFilter != null && !string.IsNullOrEmpty(defaultOwnerFilter.Name))
                    {
                        var defaultOwner = await _domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices()).GetById(defaultOwnerFilter.Name);

                        if (defaultOwner != null)
                        {
                            // Setting OwnerSearchCriteria runs its setter, which clears the
                            // location and loads that owner's locations. That is why the default
                            // location is applied only after this line.
                            OwnerSearchCriteria = IdNameValueObject.CreateNew(defaultOwnerFilter.Name, ((TenantProjection)defaultOwner).CorporateContact.Name);
                        }

                        var defaultLocationFilter = _user.Preferences.Where(x => x.Id == "DefaultLocationFilter").FirstOrDefault();

                        // The default location is looked up under the default owner and applied
                        // only when that owner was found.
                        if (defaultOwner != null && defaultLocationFilter != null && !string.IsNullOrEmpty(defaultLocationFilter.Name))
                        {
                            var defaultLocation = await _domainServiceProxy.GetServiceProxy<ILocationDomainService>(_currentSessionService.GetUseConnectedServices()).GetById(defaultOwnerFilter.Name, defaultLocationFilter.Name);

                            if (defaultLocation != null)
                            {
                                LocationSearchCriteria = IdNameValueObject.CreateNew(defaultLocationFilter.Name, ((Location)defaultLocation).Name);
                            }
                        }

                        // The sub-location preference is read only when a default owner filter
                        // with a value exists.
                        IdNameValueObject subLocationFilter = _user.Preferences.Where(x => x.Id == "SubLocationFilter").FirstOrDefault();

                        if (subLocationFilter != null)
                        {
                            // Compares with bool.TrueString ignoring case, so "true" or "TRUE"
                            // turns sub-locations on, and any other value turns them off.
                            IncludeSubLocationsSearchCriteria = subLocationFilter.Name.Equals(bool.TrueString, StringComparison.InvariantCultureIgnoreCase);
                        }
                    }
                }
            }

            // A new criteria object is built on every call, so each search starts from the fields'
            // current values.
            SearchCriteria<FormProjection> searchCriteria = new SearchCriteria<FormProjection>();
            if (!string.IsNullOrEmpty(NumberSearchCriteria))
            {
                // Asset number and serial number use their chosen operation, Contains unless
                // changed, while description and performed-by are always Contains.
                searchCriteria.AddItem("asset.number", AssetNumberOperation, NumberSearchCriteria);
            }

            if (!string.IsNullOrEmpty(SerialNumberSearchCriteria))
            {
                searchCriteria.AddItem("asset.serialNumber", SerialNumberOperation, SerialNumberSearchCriteria);
            }

            if (!string.IsNullOrEmpty(DescriptionSearchCriteria))
            {
                searchCriteria.AddItem("asset.description", SearchCriteriaOperation.Contains, DescriptionSearchCriteria);
            }

            if (TagSearchCriteria != null && TagSearchCriteria.Any())
            {
                // Tags are matched by id with In, and IsNotNull keeps out assets without tags.
                searchCriteria.AddItem("asset.tags", SearchCriteriaOperation.In, TagSearchCriteria.Cast<IdNameValueObject>().Select(n => n.Id).ToArray());
                searchCriteria.AddItem("asset.tags", SearchCriteriaOperation.IsNotNull);
            }

            if (!string.IsNullOrEmpty(PerformedBySearchCriteria))
            {
                searchCriteria.AddItem("performedBy", SearchCriteriaOperation.Contains, PerformedBySearchCriteria);
            }

            if (FormTemplateSearchCriteria != null)
            {
                searchCriteria.AddItem("formTemplateId", SearchCriteriaOperation.Equal, FormTemplateSearchCriteria.Id);
            }

            if (FormStatusSearchCriteria != null)
            {
                // The status filter is added with Equal on the nullable status value.
                searchCriteria.AddItem("status", SearchCriteriaOperation.Equal, FormStatusSearchCriteria);
            }

            if (!string.IsNullOrEmpty(OrderNumberSearchCriteria))
            {
                searchCriteria.AddItem("order", OrderNumberOperation, OrderNumberSearchCriteria);
            }

            if (!string.IsNullOrEmpty(CustPOSearchCriteria))
            {
                searchCriteria.AddItem("custPO", CustomerPONumberOperation, CustPOSearchCriteria);
            }

            if (OwnerSearchCriteria != null)
            {
                searchCriteria.AddItem("asset.owner.id", SearchCriteriaOperation.Equal, OwnerSearchCriteria.Id);
            }

            if (LocationSearchCriteria != null)
            {
                if (IncludeSubLocationsSearchCriteria)
                {
                    // Expands the chosen location to all its children and then adds the location
                    // itself. For example, L1 with children L2 and L3 gives In [L2, L3, L1], so
                    // the list is never empty here.
                    var locations = (await _domainServiceProxy.GetServiceProxy<ILocationDomainService>(_currentSessionService.GetUseConnectedServices()).GetAllChildren(OwnerSearchCriteria.Id, LocationSearchCriteria.Id)).Select(x => x.Id).ToList();
                    locations.Add(LocationSearchCriteria.Id);

                    if (locations != null && locations.Any())
                    {
                        searchCriteria.AddItem("asset.location.id", SearchCriteriaOperation.In, locations.ToArray());
                    }
                }
                else
                {
                    // Without sub-locations, only assets whose location id equals the chosen one
                    // match.
                    searchCriteria.AddItem("asset.location.id", SearchCriteriaOperation.Equal, LocationSearchCriteria.Id);
                }
            }

            if (FromCompletedDateSearchCriteria != null || ToCompletedDateSearchCriteria != null)
            {
                // A missing bound becomes open-ended: only a From date gives Between From and
                // DateTime.MaxValue, and only a To date gives DateTime.MinValue and To.
                searchCriteria.AddItem("completedDate", SearchCriteriaOperation.Between, FromCompletedDateSearchCriteria ?? DateTime.MinValue, ToCompletedDateSearchCriteria ?? DateTime.MaxValue);
            }

            return searchCriteria;
        }

        private bool CanLoadMoreItems()
        {
            // More pages are offered only when the loaded count is a positive multiple of the page
            // size. With size 50, 100 rows gives true and 73 rows gives false, because a short
            // page means the results ran out.
            return Data != null && Data.Count > 0 && Data.Count % _pageSize == 0;
        }

        /// <summary>
        /// Returns true at the first filter that is set. The date range, the sub-location flag and
        /// the model text are not considered.
        /// </summary>
        private bool CheckSearchProperties()
        {
            if (!string.IsNullOrEmpty(NumberSearchCriteria))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(SerialNumberSearchCriteria))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(DescriptionSearchCriteria))
            {
                return true;
            }

            if (TagSearchCriteria != null && TagSearchCriteria.Any())
            {
                return true;
            }

            if (!string.IsNullOrEmpty(PerformedBySearchCriteria))
            {
                return true;
            }

            if (FormTemplateSearchCriteria != null)
            {
                return true;
            }

            if (FormStatusSearchCriteria != null)
            {
                return true;
            }

            if (!string.IsNullOrEmpty(OrderNumberSearchCriteria))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(CustPOSearchCriteria))
            {
                return true;
            }

            if (OwnerSearchCriteria != null || LocationSearchCriteria != null)
            {
                return true;
            }

            if (TagSearchCriteria != null && TagSearchCriteria.Any())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Text filters become empty strings rather than null, and every match operation returns to
        /// Contains.
        /// </summary>
        private void ClearSearchCriteria()
        {
            NumberSearchCriteria = string.Empty;
            IsAssetNumberExactMatch = false;
            AssetNumberOperation = SearchCriteriaOperation.Contains;
            SerialNumberSearchCriteria = string.Empty;
            IsSerialNumberExactMatch = false;
            SerialNumberOperation = SearchCriteriaOperation.Contains;
            DescriptionSearchCriteria = string.Empty;
            TagSearchCriteria = new ObservableCollection<TenantIdNameValueObject>();
            PerformedBySearchCriteria = string.Empty;
            FormTemplateSearchCriteria = null;
            FormStatusSearchCriteria = null;
            OrderNumberSearchCriteria = string.Empty;
            IsOrderNumberExactMatch = false;
            OrderNumberOperation = SearchCriteriaOperation.Contains;
            CustPOSearchCriteria = string.Empty;
            IsCustomerPONumberExactMatch = false;
            CustomerPONumberOperation = SearchCriteriaOperation.Contains;
            // Clearing the owner through its setter also clears Locations and the location, and
            // disables location picking. Setting LocationSearchCriteria to null on the next line
            // only confirms that.
            OwnerSearchCriteria = null;
            LocationSearchCriteria = null;
            FromCompletedDateSearchCriteria = null;
            ToCompletedDateSearchCriteria = null;
            IncludeSubLocationsSearchCriteria = false;
        }

        /// <summary>
        /// Keeps only selected rows that are still in Data, with distinct ids, then fetches the
        /// full forms across all tenants (Tenant.Any) for the mass-action modal.
        /// </summary>
        private async Task<ObservableCollection<Form>> GetFormSelectedItem()
        {
            string[] formIds = Data.Where(x => SelectedItems.Contains(x)).Select(x => x.Id).Distinct().ToArray();

            return new ObservableCollection<Form>((await _domainServiceProxy.GetServiceProxy<IFormDomainService>(_currentSessionService.GetUseConnectedServices()).GetByIds(Tenant.Any, formIds)).Cast<Form>());
        }

        /// <summary>
        /// Runs the current filters as a fresh first page, replaces Data, and makes the built
        /// criteria the base for OnSearchMore.
        /// </summary>
        private async Task InternalSearch()
        {
            try
            {
                await _loadingService.ShowLoadingPopup(_translationService.Translate("Forms"));

                CanGetTotalCount = true;
                ShowTotalCount = false;

                // Switches to list mode before querying, so a later scan clears these rows before
                // adding its own.
                _isSearching = true;
                _currentSearchCriteria = await BuildSearchCriteria();
                _currentSearchCriteria.PageNumber = 1;
                _currentSearchCriteria.PageSize = _pageSize;

                IEnumerable<IFormProjection> result = await _domainServiceProxy.GetServiceProxy<IFormDomainService>(_currentSessionService.GetUseConnectedServices()).Project(Context != null ? Context.Id : CurrentUser.TenantId, _currentSearchCriteria);
                // Data is replaced, not appended, with rows sorted newest-modified first.
                Data = new ObservableCollection<FormProjection>(result.OrderByDescending(x => x.ModifiedDate).ToArray().Cast<FormProjection>());

                await _loadingService.HideLoadingPopup();
            }
            catch (Exception ex)
            {
                await _loadingService.HideLoadingPopup();
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        private async Task LoadDependentRecords()
        {
            try
            {
                // Clears the attribute, tenant, manufacturer and tag service caches, so the loads
                // that follow go back to the services.
                _domainServiceProxy.GetServiceProxy<IAttributeDomainService>(_currentSessionService.GetUseConnectedServices()).ClearCache();
                _domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices()).ClearCache();
                _domainServiceProxy.GetServiceProxy<IManufacturerDomainService>(_currentSessionService.GetUseConnectedServices()).ClearCache();
                _domainServiceProxy.GetServiceProxy<ITagDomainService>(_currentSessionService.GetUseConnectedServices()).ClearCache();

                // Tags are loaded into the shared collection only when it is null or empty, and
                // each tag is stamped with the current user's tenant id.
                if (Tags == null || !Tags.Any())
                {
                    MainContents.MainContentsViewModel.Tags = new ObservableCollection<TenantIdNameValueObject>((await _domainServiceProxy.GetServiceProxy<ITagDomainService>(_currentSessionService.GetUseConnectedServices()).GetAll(true)).Select(x => TenantIdNameValueObject.CreateNew(x.Id, x.Name, CurrentUser.TenantId)).OrderBy(x => x.Name).ToArray());
                }

                // Form templates are always reloaded for the signed-in tenant, sorted by name for
                // the template filter.
                IFormTemplate[] formTemplates = await _domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>(_currentSessionService.GetUseConnectedServices()).GetAll(CurrentUser.TenantId);
                FormTemplates = new ObservableCollection<IdNameValueObject>(formTemplates.Select(x => IdNameValueObject.CreateNew(x.Id, x.Name)).OrderBy(x => x.Name).ToArray());
            }
            catch (Exception exception)
            {
                await _exceptionHandlerService.HandleError(exception);
            }
        }

        private void OnClearCustomer()
        {
            SelectedCustomer = null;
        }

        private void OnClearFormStatus()
        {
            FormStatusSearchCriteria = null;
        }

        private void OnClearFormTemplate()
        {
            FormTemplateSearchCriteria = null;
        }

        /// <summary>
        /// Nulls the field; the TagSearchCriteria getter then returns a new empty collection, so no
        /// tag filter is applied.
        /// </summary>
        private void OnClearTags()
        {
            TagSearchCriteria = null;
        }

        /// <summary>
        /// Removes one tag from the filter by rebuilding the collection, so the setter fires change
        /// notification. If the last tag is removed, the field is stored as null, which the getter
        /// turns into an empty collection.
        /// </summary>
        private void OnDeleteTag(TenantIdNameValueObject tag)
        {
            if (TagSearchCriteria != null && TagSearchCriteria.Any() && TagSearchCriteria.Contains(tag))
            {
                var list = TagSearchCriteria.ToList();
                list.Remove(tag);
                TagSearchCriteria = list.Any() ? new ObservableCollection<TenantIdNameValueObject>(list.ToArray()) : null;
            }
        }

        private async void OnMoreActions()
        {
            // Offers a single action besides cancel. The selection is compared with the translated
            // text, so both sides use the same translation.
            var actions = await _notificationService.ShowActionSheet(_translationService.Translate("MoreActions"), _translationService.Translate("Cancel"), null, _translationService.Translate("TotalCount"));
            if (actions.Equals(_translationService.Translate("TotalCount")))
            {
                await OnSearchCount();
                // After counting, shows the result with a thousands separator, for example 12345
                // as "12,345" under an English culture. A failed count leaves TotalCount null,
                // which formats as empty.
                await _alertService.ShowMessage(_translationService.Translate("TotalCount"), $"{_translationService.Translate("TotalCount")}: {TotalCount:n0}");
            }
        }

        /// <summary>
        /// CurrentAction is set before reading, so a Load that runs meanwhile takes the scanning
        /// branch and then resets it. An empty or cancelled read does not search.
        /// </summary>
        private async void OnScanBarcode()
        {
            CurrentAction = FormListActions.ScanningBarcode;
            string barcode = await _barcodeReaderService.Read();

            if (!string.IsNullOrEmpty(barcode))
            {
                // SearchByBarcode is async void, so this call starts the search without waiting
                // for it.
                SearchByBarcode(barcode);
            }
        }

        /// <summary>
        /// Only raises ScanChip; the chip ids arrive later through SearchByTag.
        /// </summary>
        private void OnScanChip()
        {
            ScanChip();
        }

        /// <summary>
        /// A null result from the picker means cancelled. Otherwise the chosen tags are merged into
        /// the current filter, skipping any the list already Contains, and the filter is replaced
        /// as a new collection.
        /// </summary>
        private async void OnSelectCategory()
        {
            Tag[] tags = await SelectCategory();
            if (tags == null)
            {
                return;
            }

            if (TagSearchCriteria == null)
            {
                TagSearchCriteria = new ObservableCollection<TenantIdNameValueObject>(tags.Select(x => TenantIdNameValueObject.CreateNew(x.Id, x.Name, x.TenantId)).ToArray());
            }
            else
            {
                List<TenantIdNameValueObject> categories = new List<TenantIdNameValueObject>(TagSearchCriteria);

                foreach (var tag in tags)
                {
                    TenantIdNameValueObject category = TenantIdNameValueObject.CreateNew(tag.Id, tag.Name, tag.TenantId);
                    if (!categories.Contains(category))
                    {
                        categories.Add(category);
                    }
                }

                TagSearchCriteria = new ObservableCollection<TenantIdNameValueObject>(categories.ToArray());
            }
        }

        /// <summary>
        /// Location picking needs an owner, so this returns without opening the picker when none is
        /// selected.
        /// </summary>
        private async void OnSelectLocation()
        {
            if (OwnerSearchCriteria == null)
            {
                return;
            }

            // A null result from the picker leaves the current location unchanged.
            var seletedItem = await SelectLocation(LocationSearchCriteria?.Id, OwnerSearchCriteria.Id);
            if (seletedItem != null)
            {
                LocationSearchCriteria = IdNameValueObject.CreateNew(seletedItem.Id, seletedItem.Name);
            }
        }

        /// <summary>
        /// Passes the form's WorkflowId to the navigation event; there is no null check on the
        /// form.
        /// </summary>
        private void OnWorkflowDetails(FormProjection form)
        {
            NavigateToWorkflowDetails(form.WorkflowId);
        }

        private async Task OrderPOMassAction()
        {
            // The modal receives full Form objects for the selected rows, loaded through
            // GetFormSelectedItem.
            ShowMassActionModal(await GetFormSelectedItem());
        }

        /// <summary>
        /// Collects the distinct asset ids of forms that have an asset, loads those assets under
        /// the user's tenant, and passes them to the asset overload. A null or empty array does
        /// nothing.
        /// </summary>
        private async Task UpdateAssetCoordinates(IFormProjection[] forms)
        {
            if (forms != null && forms.Any())
            {
                string[] assetIds = forms.Where(n => n.Asset != null && !string.IsNullOrEmpty(n.Asset.Id)).Select(n => n.Asset.Id).Distinct().ToArray();
                IAsset[] assets = await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).GetByIds(CurrentUser.TenantId, assetIds);
                await UpdateAssetCoordinates(assets);
            }
        }

        private async Task UpdateAssetCoordinates(IAsset[] assets)
        {
            GpsCoordinate gpsCoordinates = null;
            try
            {
                // Any failure to get a position is swallowed, which leaves the coordinates null,
                // so no asset is touched.
                gpsCoordinates = await _gpsCoordinatesService.GetCurrent(_currentSessionService.GetGeolocationAccuracy());
            }
            catch (Exception)
            {
            }

            // Every asset gets the same current latitude and longitude and is saved one at a time
            // under its own tenant, so a failed update stops the remaining ones.
            if (gpsCoordinates != null && assets.Any())
            {
                foreach (Asset asset in assets.Cast<Asset>())
                {
                    asset.SetCoordinates(gpsCoordinates.Latitude, gpsCoordinates.Longitude);
                    await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).Update(asset.TenantId, asset.Id, asset);
                }
            }
        }

        /// <summary>
        /// Explicit interface implementation that exposes the inherited SearchCommand through
        /// IFormListViewModel.
        /// </summary>
        RelayCommand IFormListViewModel.SearchCommand
        {
            get
            {
                return SearchCommand;
            }
        }
    }
}
