/*
 * Drives a searchable, paged list of assets for one tenant. Filter values from the search panel
 * are turned into a criteria object by BuildSearchCriteria and sent to the asset domain service's
 * Project call. The results replace Data, are sorted by SortBy, and get their images filled in by
 * a background task. Barcode and tag scans take a separate path: they query one kind of
 * identifier, add new matches to the rows already shown, and stamp the current GPS position on the
 * matched assets in the background. OnSearchMore pages through _currentSearchCriteria, which only
 * a full search or a barcode scan sets, so one of those must run first. Bulk actions pass the
 * selected rows that are still in Data to the view through events.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Mobile.Barcode;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Services;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.CustomStatuses;
using PribeVio.TESSALink.Model.Custom;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.Model.Users;
using PribeVio.TESSALink.ViewModels.Login;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;
using PribeVio.TESSALink.ViewModels.MainContents;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Assets.AssetList
{
    /// <summary>
    /// List screen model whose rows are AssetProjection items. Members used here but not declared
    /// in this class, such as Data, CanSearch, CurrentUser and HasPermission, come from the list
    /// base. This class sets Data and CanSearch itself and reads the other two for permissions and
    /// the fallback tenant.
    /// </summary>
    public class AssetListViewModel : ListViewModel<AssetProjection>, IAssetListViewModel
    {
        #region Constructors

        /// <summary>
        /// Every service argument is required, and a null one throws TESSALinkException carrying
        /// the parameter name. currentUser is handed to the base and is not checked here. The order
        /// below matters: the commands are created before the criteria are cleared, because the
        /// filter setters that ClearSearchCriteria runs call SearchCommand.RaiseCanExecuteChanged.
        /// </summary>
        public AssetListViewModel(
            IApplicationManager applicationManager,
            ICurrentUser currentUser,
            IDomainServiceProxy domainServiceProxy,
            IExceptionHandlerService exceptionHandlerService,
            IGeolocationService gpsCoordinatesService,
            ILoadingService loadingService,
            IAlertService alertService,
            IBarcodeReaderService barcodeReaderService,
            IInstrumentation instrumentation,
            INotificationService notificationService,
            ITranslationService translationService,
            ICurrentSessionService currentSessionService) : base(currentUser)
        {
            _applicationManager = applicationManager ?? throw new TESSALinkException(nameof(applicationManager));
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _barcodeReaderService = barcodeReaderService ?? throw new TESSALinkException(nameof(barcodeReaderService));
            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));
            _notificationService = notificationService ?? throw new TESSALinkException(nameof(notificationService));
            _gpsCoordinatesService = gpsCoordinatesService ?? throw new TESSALinkException(nameof(gpsCoordinatesService));

            // CanEdit demands every entry of this array, so adding a permission here narrows who
            // may edit. The array is public and settable, so a caller can replace it after
            // construction.
            EditPermissions = new[] { "update:asset" };

            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));
            _instrumentation = instrumentation ?? throw new TESSALinkException(nameof(instrumentation));

            // SearchCommand is assigned here, ahead of the ClearSearchCriteria call below. Each
            // criteria setter raises its can-execute change, which needs the command to exist
            // already.
            SearchCommand = new RelayCommand(OnSearch);
            // Counting uses the async command type, so OnSearchCount returns a Task that
            // OnMoreActions can also await directly before it reads TotalCount.
            SearchCountCommand = new RelayCommandAsync(OnSearchCount);
            // Load more carries the CanLoadMoreItems test, so it is offered only when the rows
            // shown form whole pages.
            SearchMoreCommand = new RelayCommand(OnSearchMore, CanLoadMoreItems);
            SearchByAssetNumberOrSerialNumberCommand = new RelayCommand(OnSearchByAssetNumberOrSerialNumber);
            // Barcode and tag searches take their input as the command parameter. OnScanBarcode
            // also calls the barcode handler directly with the text the reader returns.
            SearchByBarcodeCommand = new RelayCommand<string>(OnSearchByBarcode);
            SearchByTagCommand = new RelayCommand<string[]>(OnSearchByTag);
            ScanBarcodeCommand = new RelayCommand(OnScanBarcode);
            ScanChipCommand = new RelayCommand(OnScanChip);
            // Adding one asset and adding all rows both end in the AddAssetToMyList event. The
            // view decides what a list membership means.
            AddAssetToMyListCommand = new RelayCommand<IAssetProjection>(OnAddAssetToMyList);
            AddAllAssetsToMyListCommand = new RelayCommand(OnAddAllAssetsToMyList);
            // LoadLocations is async void, so invoking this command does not wait for the location
            // list to arrive.
            LoadLocationsCommand = new RelayCommand(LoadLocations);
            // The bulk-action commands below each raise a modal event with the current selection,
            // filtered to rows still in Data by GetAssetSelectedItem.
            ApplyAssetTemplateCommand = new RelayCommand(OnApplyAssetTemplateCommand);
            ApplyAttachmentsCommand = new RelayCommand(OnApplyAttachmentsCommand);
            ReorderCommand = new RelayCommand(OnReorder);
            FillFormsCommand = new RelayCommand(OnFillForms);
            EditAssetPropertiesCommand = new RelayCommand(OnEditAssetProperties);
            CheckInOutCommand = new RelayCommand(OnCheckInOutCommand);
            DeleteTagCommand = new RelayCommand<TenantIdNameValueObject>(OnDeleteTag);
            BeginContinueWorkflowCommand = new RelayCommand(OnBeginContinueWorkflowCommand);
            SelectCategoryCommand = new RelayCommand(OnSelectCategory);
            SelectLocationCommand = new RelayCommand(OnSelectLocation);

            // Each clear command resets one filter through its property, so change notification
            // and the search command refresh happen exactly as they do for a user edit.
            ClearAttributeCommand = new RelayCommand(OnClearAttribute);
            ClearLocationCommand = new RelayCommand(ClearLocation);
            ClearManufacturerCommand = new RelayCommand(OnClearManufacturer);
            ClearStatusCommand = new RelayCommand(OnClearStatus);
            ClearAssetScheduleDueStatusCommand = new RelayCommand(OnClearAssetScheduleDueStatus);
            ClearTagCommand = new RelayCommand(OnClearTag);
            ClearFromInServiceDateSearchCriteriaCommand = new RelayCommand(OnClearFromInServiceDateSearchCriteria);
            ClearToInServiceDateSearchCriteriaCommand = new RelayCommand(OnClearToInServiceDateSearchCriteria);
            ClearFromExpirationDateSearchCriteriaCommand = new RelayCommand(OnClearFromExpirationDateSearchCriteria);
            ClearToExpirationDateSearchCriteriaCommand = new RelayCommand(OnClearToExpirationDateSearchCriteria);
            ClearFromDateOfManufactureSearchCriteriaCommand = new RelayCommand(OnClearFromDateOfManufactureSearchCriteria);
            ClearToDateOfManufactureSearchCriteriaCommand = new RelayCommand(OnClearToDateOfManufactureSearchCriteria);
            ClearOwnerSearchCriteriaCommand = new RelayCommand(OnClearOwnerSearchCriteria);
            ClearCheckOperationCommand = new RelayCommand(OnClearCheckOperationType);
            ClearCheckedByCommand = new RelayCommand(OnClearCheckedBy);
            // More actions opens an action sheet whose answer is matched by its translated caption
            // in OnMoreActions.
            MoreActionsCommand = new RelayCommand(OnMoreActions);
            // Chip commands work on ChipIdSearchCriteria in place. Adding upper-cases the value
            // and deleting needs the exact stored text.
            AddChipCommand = new RelayCommand<string>(AddChip);
            DeleteChipCommand = new RelayCommand<string>(DeleteChip);

            // CanCreateNew is read at each can-execute query, so create availability follows the
            // current permissions without a stored flag.
            CreateNewCommand = new RelayCommand(OnCreateNew, () => CanCreateNew);
            // This command reaches OnRefresh, which only runs the search again. The public Refresh
            // method also reloads tags, manufacturers and tenants first.
            RefreshCommand = new RelayCommand(OnRefresh);
            // Labels are generated for the context tenant, or the user's own tenant, using the ids
            // of the selected rows. Each selected item must be an AssetProjection.
            OpenGenerateLabelModalCommand = new RelayCommand(() => OpenGenerateLabel(Context?.Id ?? CurrentUser.TenantId, SelectedItems.Select(n => ((AssetProjection)n).Id).ToArray()));

            // Every criterion is cleared at construction, so the status filter starts null, not at
            // the empty status from the field initializer.
            ClearSearchCriteria();
            // CanSearch starts true, so the search panel is available when the screen first shows,
            // before any search has run.
            CanSearch = true;
        }

        #endregion

        #region Events

        /// <summary>
        /// Every event starts with a no-op handler, so raising one needs no null check even when
        /// the view has not subscribed.
        /// </summary>
        public event Action<IAssetProjection> AddAssetToMyList = (e) => { };
        public event Action<ObservableCollection<IAssetProjection>> ApplyAssetTemplateModal = (e) => { };
        public event Action<ObservableCollection<IAssetProjection>> ApplyAttachmentsModal = (e) => { };
        public event Action<ObservableCollection<IAssetProjection>> ApplyReorderModal = (e) => { };
        public event Action<ObservableCollection<IAssetProjection>> BeginContinueWorkflowModal = (e) => { };
        public event Action<ObservableCollection<IAssetProjection>> CheckInOutModal = (e) => { };
        public event Action CreateNew = () => { };
        public event Action DataLoaded = () => { };
        public event Action<ObservableCollection<IAssetProjection>> EditAssetPropertiesModal = (e) => { };
        public event Action<ObservableCollection<IAssetProjection>> FillFormModal = (e) => { };
        /// <summary>
        /// OpenGenerateLabel receives the tenant id first and the selected asset ids second.
        /// </summary>
        public event Action<string, string[]> OpenGenerateLabel = (e, n) => { };
        public event Action RefreshRequested = () => { };
        public event Action<IAssetProjection> RemoveAssetFromMyList = (e) => { };
         public event Action ScanBarcode = () => { };
        public event Action ScanChip = () => { };
        /// <summary>
        /// The picker events default to returning a completed null result. OnSelectCategory and
        /// OnSelectLocation treat null as a cancelled pick and change nothing.
        /// </summary>
        public event Func<Task<Tag[]>> SelectCategory = () => Task.FromResult<Tag[]>(null);
        /// <summary>
        /// SelectLocation receives the current location id (or null) first and the owner id second,
        /// matching the call in OnSelectLocation.
        /// </summary>
        public event Func<string, string, Task<Location>> SelectLocation = (location, s) => Task.FromResult<Location>(null);

        #endregion

        #region Fields

        private readonly IAlertService _alertService;
        private readonly IApplicationManager _applicationManager;
        private readonly IBarcodeReaderService _barcodeReaderService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly IGeolocationService _gpsCoordinatesService;
        private readonly IInstrumentation _instrumentation;
        private readonly INotificationService _notificationService;
        private readonly ITranslationService _translationService;
        /// <summary>
        /// Due status is the only filter not sent to the server. InternalSearch applies it to the
        /// page already fetched.
        /// </summary>
        private DueStatus? _assetScheduleDueStatusSearchCriteria;
        private TESSALink.Model.Attributes.Attribute _attributesSearchCriteria;
        private object _attributeValueSearchCriteria;
        private string _barcodeSearchCriteria;
        private bool _canCheckInOut;
        private bool _canEdit;
        private bool _canSelectLocation;
        /// <summary>
        /// All text operations start as StartsWith, and ClearSearchCriteria resets them to the same
        /// value.
        /// </summary>
        private SearchCriteriaOperation _assetNumberOperation = SearchCriteriaOperation.StartsWith;
        /// <summary>
        /// Starts true so the count button is offered before any count has run. The TotalCount and
        /// TotalCountLoading setters keep it in step afterwards.
        /// </summary>
        private bool _canGetTotalCount = true;
        private bool _canUpdateAsset = true;
        private IdNameValueObject _checkedByCriteria;
        private AssetCheckOperationType? _checkOperationTypeCriteria;
        /// <summary>
        /// Created on first read by the ChipIdSearchCriteria getter. AddChip and DeleteChip then
        /// change it in place.
        /// </summary>
        private ObservableCollection<string> _chipIdSearchCriteria;
        private SearchCriteriaOperation _descriptionOperation = SearchCriteriaOperation.StartsWith;
        private IdNameValueObject _context;
        /// <summary>
        /// Set before Load by the caller, or by the scan handlers. Load acts on it once and then
        /// resets it to None.
        /// </summary>
        private AssetListActions _currentAction;
        private string _currentChipId;
        /// <summary>
        /// Paging state for load more. InternalSearch stores the full filter set here and a barcode
        /// scan stores an exact-barcode query. OnSearchMore only changes its page number and size.
        /// </summary>
        private ISearchCriteria<AssetProjection> _currentSearchCriteria;
        private string _descriptionSearchCriteria;
        private DateTime? _fromCreatedDateSearchCriteria;
        private DateTime? _fromDateOfManufactureSearchCriteria;
        private DateTime? _fromExpirationDateSearchCriteria;
        private DateTime? _fromInServiceDateSearchCriteria;
        private bool _hasProtectedAssets;
        private bool _hasSelectedItems;
        private bool _includeSubLocationsSearchCriteria;
        private bool _isAssetNumberExactMatch;
        /// <summary>
        /// Guard that makes OnSearchMore ignore a second tap while a page request is still running.
        /// </summary>
        private bool _isLoadingMore;
        private bool _isModelNumberExactMatch;
        private bool _isOwnerSelected;
        private bool _isPartNumberExactMatch;
        /// <summary>
        /// Starts true, so the first barcode or tag scan on a fresh screen empties Data before
        /// adding its results.
        /// </summary>
        private bool _isSearching = true;
        private bool _isSerialNumberExactMatch;
        private ObservableCollection<ILocation> _locations;
        private IdNameValueObject _locationSearchCriteria;
        private IdNameValueObject _manufacturerSearchCriteria;
        private SearchCriteriaOperation _modelNumberOperation = SearchCriteriaOperation.StartsWith;
        private string _modelNumberSearchCriteria;
        private string _modelSearchCriteria;
        private string _numberSearchCriteria;
        private IdNameValueObject _ownerSearchCriteria;
        /// <summary>
        /// Rows per request. Stays at 50 until SetUserPreferences replaces it with the user's
        /// maximum fetched records.
        /// </summary>
        private int _pageSize = 50;
        private SearchCriteriaOperation _partNumberOperation = SearchCriteriaOperation.StartsWith;
        private string _partNumberSearchCriteria;
        private Asset _selectedItem;
        private ObservableCollection<IAssetProjection> _selectedItems;
        private SearchCriteriaOperation _serialNumberOperation = SearchCriteriaOperation.StartsWith;
        private string _serialNumberSearchCriteria;
        private ILoadingService _loadingService;
        private CustomStatus _statusSearchCriteria = null;
        private bool _showTotalCount;
        private bool _togglePanelOnSearch = true;
        /// <summary>
        /// Null until the user picks an option. SortList leaves rows in server order while it is
        /// null.
        /// </summary>
        private AssetListSorting _sortBy;
        private ObservableCollection<TenantIdNameValueObject> _tagSearchCriteria;
        private ObservableCollection<IdNameValueObject> _tenants;
        private DateTime? _toCreatedDateSearchCriteria;
        private DateTime? _toDateOfManufactureSearchCriteria;
        private DateTime? _toExpirationDateSearchCriteria;
        private DateTime? _toInServiceDateSearchCriteria;
        /// <summary>
        /// Null means no count is known. The setter shows the number and hides the count button
        /// whenever a value is present.
        /// </summary>
        private int? _totalCount;
        private bool _totalCountLoading;
        /// <summary>
        /// Cached user record. Its being null also decides whether BuildSearchCriteria applies the
        /// default filters from the user's preferences.
        /// </summary>
        private User _user;
        /// <summary>
        /// Cached preferences. Only a non-null fetch changes _pageSize, and later calls skip the
        /// fetch.
        /// </summary>
        private IUserPreferences _userPreferences;
        private ObservableCollection<IdNameValueObject> _users;

        #endregion

        #region Properties

        public RelayCommand AddAllAssetsToMyListCommand { get; protected set; }
        public RelayCommand<IAssetProjection> AddAssetToMyListCommand { get; protected set; }
        public RelayCommand<string> AddChipCommand { get; set; }
        public RelayCommand ApplyAssetTemplateCommand { get; protected set; }
        public RelayCommand ApplyAttachmentsCommand { get; set; }

        /// <summary>
        /// The operation setters do not refresh the search command. An operation on its own never
        /// adds a criterion, because BuildSearchCriteria needs the matching text to be non-empty.
        /// </summary>
        public SearchCriteriaOperation AssetNumberOperation
        {
            get { return _assetNumberOperation; }
            set { SetProperty(ref _assetNumberOperation, value); }
        }

        /// <summary>
        /// Stored like the other filters, but it only takes effect after the server call, in
        /// InternalSearch.
        /// </summary>
        public DueStatus? AssetScheduleDueStatusSearchCriteria
        {
            get { return _assetScheduleDueStatusSearchCriteria; }
            set
            {
                SetProperty(ref _assetScheduleDueStatusSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// A new array is built on each read. It is ordered by member name, not numeric value, so
        /// the picker lists statuses alphabetically.
        /// </summary>
        public DueStatus[] AssetScheduleDueStatusTypes => ((DueStatus[])Enum.GetValues(typeof(DueStatus))).OrderBy(x => x.ToString()).ToArray();

        /// <summary>
        /// Each read builds a new collection from the shared attribute list, ordered by name and
        /// then by data type. Attributes that share a name therefore appear grouped by type.
        /// </summary>
        public ObservableCollection<TESSALink.Model.Attributes.Attribute> Attributes => new ObservableCollection<TESSALink.Model.Attributes.Attribute>(MainContentsViewModel.Attributes.OrderBy(n => n.Name).ThenBy(n => n.DataType));

        public TESSALink.Model.Attributes.Attribute AttributesSearchCriteria
        {
            get { return _attributesSearchCriteria; }
            set
            {
                SetProperty(ref _attributesSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Typed as object so any attribute data type can be held. BuildSearchCriteria sends it
        /// only when an attribute is also chosen.
        /// </summary>
        public object AttributeValueSearchCriteria
        {
            get { return _attributeValueSearchCriteria; }
            set
            {
                SetProperty(ref _attributeValueSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// In a panel search the barcode matches as StartsWith, so "AB" also finds "AB12". A
        /// scanned barcode goes through OnSearchByBarcode and must match exactly.
        /// </summary>
        public string BarcodeSearchCriteria
        {
            get { return _barcodeSearchCriteria; }
            set
            {
                SetProperty(ref _barcodeSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand BeginContinueWorkflowCommand { get; set; }

        public bool CanCheckInOut
        {
            // Check-in/out needs either permission and an online login. The stored value is not
            // read.
            get => (HasPermission("check-in:asset") || HasPermission("check-out:asset")) && _applicationManager.LoginType == LoginType.Online;
            // The stored field is never read, because the getter recomputes from permissions and
            // login type. Setting serves only to raise change notification, so bindings read the
            // getter again.
            set
            {
                SetProperty(ref _canCheckInOut, value);
                OnPropertyChanged(nameof(CanCheckInOut));
            }
        }

        /// <summary>
        /// Create and delete availability come straight from permissions, with no stored flag.
        /// </summary>
        public bool CanCreateNew => HasPermission("create:asset");

        public bool CanDelete => HasPermission("delete:asset");

        public bool CanEdit
        {
            // Editing needs the stored flag and every permission in EditPermissions.
            get => _canEdit && EditPermissions.All(HasPermission);
            // This setter raises no change notification, so a bound view sees the new value only
            // when it reads CanEdit again.
            set => _canEdit = value;
        }

        /// <summary>
        /// Normally driven through TotalCount and TotalCountLoading rather than set directly.
        /// </summary>
        public bool CanGetTotalCount
        {
            get => _canGetTotalCount;
            set => SetProperty(ref _canGetTotalCount, value);
        }

        /// <summary>
        /// Check-in/out filters are offered only to online logins, the same login rule
        /// CanCheckInOut uses.
        /// </summary>
        public bool CanSearchCheckInOut => _applicationManager.LoginType == LoginType.Online;

        /// <summary>
        /// Kept in step by the owner setter, which enables location picking only while an owner is
        /// chosen.
        /// </summary>
        public bool CanSelectLocation
        {
            get { return _canSelectLocation; }
            set { SetProperty(ref _canSelectLocation, value); }
        }

        /// <summary>
        /// Both the stored flag and the update:asset permission must hold. Example: the flag true
        /// with no permission gives false.
        /// </summary>
        public bool CanUpdateAsset
        {
            get { return _canUpdateAsset && HasPermission("update:asset"); }
            set { SetProperty(ref _canUpdateAsset, value); }
        }

        /// <summary>
        /// Sent as a nested check-in/out filter on the id of the user who checked the asset.
        /// </summary>
        public IdNameValueObject CheckedByCriteria
        {
            get { return _checkedByCriteria; }
            set
            {
                SetProperty(ref _checkedByCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand CheckInOutCommand { get; protected set; }

        public AssetCheckOperationType? CheckOperationTypeCriteria
        {
            get { return _checkOperationTypeCriteria; }
            set
            {
                SetProperty(ref _checkOperationTypeCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Sorted by name, like the due status types, and rebuilt on each read.
        /// </summary>
        public AssetCheckOperationType[] CheckOperationTypes => ((AssetCheckOperationType[])Enum.GetValues(typeof(AssetCheckOperationType))).OrderBy(x => x.ToString()).ToArray();

        /// <summary>
        /// The getter creates an empty collection on first read, so readers always get one. Add and
        /// Remove on it bypass this setter and do not refresh the search command.
        /// </summary>
        public ObservableCollection<string> ChipIdSearchCriteria
        {
            get { return _chipIdSearchCriteria ?? (_chipIdSearchCriteria = new ObservableCollection<string>()); }
            set
            {
                SetProperty(ref _chipIdSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand ClearAssetScheduleDueStatusCommand { get; protected set; }
        public RelayCommand ClearAttributeCommand { get; protected set; }
        public RelayCommand ClearCategoryCommand { get; set; }
        public RelayCommand ClearCheckedByCommand { get; protected set; }
        public RelayCommand ClearCheckOperationCommand { get; protected set; }
        public RelayCommand ClearFromDateOfManufactureSearchCriteriaCommand { get; set; }
        public RelayCommand ClearFromExpirationDateSearchCriteriaCommand { get; set; }
        public RelayCommand ClearFromInServiceDateSearchCriteriaCommand { get; set; }
        public RelayCommand ClearLocationCommand { get; set; }
        public RelayCommand ClearManufacturerCommand { get; protected set; }
        public RelayCommand ClearOwnerSearchCriteriaCommand { get; protected set; }
        public RelayCommand ClearStatusCommand { get; protected set; }
        public RelayCommand ClearTagCommand { get; set; }
        public RelayCommand ClearToDateOfManufactureSearchCriteriaCommand { get; set; }
        public RelayCommand ClearToExpirationDateSearchCriteriaCommand { get; set; }
        public RelayCommand ClearToInServiceDateSearchCriteriaCommand { get; set; }

        /// <summary>
        /// The tenant whose assets, owners and users are queried. When it is null every query falls
        /// back to the user's own tenant. Setting it reloads nothing by itself.
        /// </summary>
        public IdNameValueObject Context
        {
            get { return _context; }
            set { SetProperty(ref _context, value); }
        }

        /// <summary>
        /// Read live from the shared main contents, so ShowContext reflects whatever that list
        /// holds now.
        /// </summary>
        public ObservableCollection<IdNameValueObject> ContextTenants => MainContentsViewModel.Context;

        /// <summary>
        /// Read by Load and set by the scan handlers before they start.
        /// </summary>
        public AssetListActions CurrentAction
        {
            get { return _currentAction; }
            set { SetProperty(ref _currentAction, value); }
        }

        /// <summary>
        /// Text of the chip entry field. AddChip empties it after accepting any non-blank value.
        /// </summary>
        public string CurrentChipId
        {
            get => _currentChipId;
            set => SetProperty(ref _currentChipId, value);
        }

        public RelayCommand<string> DeleteChipCommand { get; set; }
        public RelayCommand<TenantIdNameValueObject> DeleteTagCommand { get; set; }

        /// <summary>
        /// DescriptionOperation and DescriptionSearchCriteria together form the description item.
        /// The description setter does not refresh the search command.
        /// </summary>
        public SearchCriteriaOperation DescriptionOperation
        {
            get { return _descriptionOperation; }
            set { SetProperty(ref _descriptionOperation, value); }
        }

        public string DescriptionSearchCriteria
        {
            get { return _descriptionSearchCriteria; }
            set { SetProperty(ref _descriptionSearchCriteria, value); }
        }

        public RelayCommand EditAssetPropertiesCommand { get; protected set; }

        /// <summary>
        /// Any permission listed must be held for CanEdit to be true. An empty array would leave
        /// only the stored flag.
        /// </summary>
        public string[] EditPermissions { get; set; }
        public RelayCommand FillFormsCommand { get; protected set; }

        /// <summary>
        /// Each date range is sent as a Between item as soon as either end is set. Both ends must
        /// be cleared to drop the range.
        /// </summary>
        public DateTime? FromCreatedDateSearchCriteria
        {
            get { return _fromCreatedDateSearchCriteria; }
            set
            {
                SetProperty(ref _fromCreatedDateSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public DateTime? FromDateOfManufactureSearchCriteria
        {
            get { return _fromDateOfManufactureSearchCriteria; }
            set
            {
                SetProperty(ref _fromDateOfManufactureSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public DateTime? FromExpirationDateSearchCriteria
        {
            get { return _fromExpirationDateSearchCriteria; }
            set
            {
                SetProperty(ref _fromExpirationDateSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public DateTime? FromInServiceDateSearchCriteria
        {
            get { return _fromInServiceDateSearchCriteria; }
            set
            {
                SetProperty(ref _fromInServiceDateSearchCriteria, value);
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

        /// <summary>
        /// Matters only when a location is chosen. It then widens the location filter to the
        /// location's children.
        /// </summary>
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

        public bool IsModelNumberExactMatch
        {
            get { return _isModelNumberExactMatch; }
            set { SetProperty(ref _isModelNumberExactMatch, value); }
        }

        public bool IsOwnerSelected => OwnerSearchCriteria != null;

        public bool IsPartNumberExactMatch
        {
            get { return _isPartNumberExactMatch; }
            set { SetProperty(ref _isPartNumberExactMatch, value); }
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

        /// <summary>
        /// Bound to LoadLocations, which empties the location filter before fetching.
        /// </summary>
        public RelayCommand LoadLocationsCommand { get; set; }

        /// <summary>
        /// Candidate locations for the chosen owner. LoadLocations leaves it empty when there is no
        /// owner.
        /// </summary>
        public ObservableCollection<ILocation> Locations
        {
            get { return _locations; }
            set { SetProperty(ref _locations, value); }
        }

        /// <summary>
        /// Cleared whenever the owner list is reloaded or the owner filter is cleared. A location
        /// only means something under its owner.
        /// </summary>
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
        /// Shared manufacturer list. LoadDependentRecords fills it when it is empty.
        /// </summary>
        public ObservableCollection<IdNameValueObject> Manufacturers => MainContentsViewModel.Manufacturers;

        public IdNameValueObject ManufacturerSearchCriteria
        {
            get { return _manufacturerSearchCriteria; }
            set
            {
                SetProperty(ref _manufacturerSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public SearchCriteriaOperation ModelNumberOperation
        {
            get { return _modelNumberOperation; }
            set { SetProperty(ref _modelNumberOperation, value); }
        }

        public string ModelNumberSearchCriteria
        {
            get { return _modelNumberSearchCriteria; }
            set
            {
                SetProperty(ref _modelNumberSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Free text used only by OnSearchByAssetNumberOrSerialNumber. It is not part of
        /// BuildSearchCriteria and does not refresh the search command.
        /// </summary>
        public string ModelSearchCriteria
        {
            get { return _modelSearchCriteria; }
            set { SetProperty(ref _modelSearchCriteria, value); }
        }

        public RelayCommand MoreActionsCommand { get; set; }

        public bool NeedsRefresh { get; set; }

        /// <summary>
        /// The asset number text, sent under the "number" property with AssetNumberOperation.
        /// </summary>
        public string NumberSearchCriteria
        {
            get { return _numberSearchCriteria; }
            set
            {
                SetProperty(ref _numberSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand OpenGenerateLabelModalCommand { get; set; }

        /// <summary>
        /// Setting an owner does not drop the current location. LoadLocations and
        /// OnClearOwnerSearchCriteria do that.
        /// </summary>
        public IdNameValueObject OwnerSearchCriteria
        {
            get { return _ownerSearchCriteria; }
            set
            {
                SetProperty(ref _ownerSearchCriteria, value);
                // Location picking is enabled only while an owner is chosen.
                CanSelectLocation = _ownerSearchCriteria != null;
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public SearchCriteriaOperation PartNumberOperation
        {
            get { return _partNumberOperation; }
            set { SetProperty(ref _partNumberOperation, value); }
        }

        public string PartNumberSearchCriteria
        {
            get { return _partNumberSearchCriteria; }
            set
            {
                SetProperty(ref _partNumberSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand ReorderCommand { get; set; }

        public RelayCommand ScanBarcodeCommand { get; protected set; }
        public RelayCommand ScanChipCommand { get; protected set; }
        public RelayCommand SearchByAssetNumberOrSerialNumberCommand { get; protected set; }
        public RelayCommand<string> SearchByBarcodeCommand { get; private set; }
        public RelayCommand<string[]> SearchByTagCommand { get; private set; }
        public RelayCommandAsync SearchCountCommand { get; protected set; }
        public RelayCommand SearchMoreCommand { get; protected set; }
        public RelayCommand SelectCategoryCommand { get; set; }

        /// <summary>
        /// Typed as a full Asset, unlike the AssetProjection rows in Data.
        /// </summary>
        public Asset SelectedItem
        {
            get { return _selectedItem; }
            set { SetProperty(ref _selectedItem, value); }
        }

        /// <summary>
        /// Created empty on first read. GetAssetSelectedItem intersects it with Data before any
        /// bulk action uses it.
        /// </summary>
        public ObservableCollection<IAssetProjection> SelectedItems
        {
            get => _selectedItems ?? (_selectedItems = new ObservableCollection<IAssetProjection>());
            set => SetProperty(ref _selectedItems, value);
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

        /// <summary>
        /// The null-conditional makes a missing list compare as false. With no list or one tenant
        /// the context picker is hidden, and with two or more it is shown.
        /// </summary>
        public bool ShowContext => ContextTenants?.Count > 1;

        /// <summary>
        /// Label generation is offered only when the tenant preferences carry that custom feature.
        /// </summary>
        public bool ShowGenerateLabel => MainContentsViewModel.TenantPreferences.HasCustomFeature(CustomFeatureType.AldatoLabel);

        public bool ShowTotalCount
        {
            get => _showTotalCount;
            set => SetProperty(ref _showTotalCount, value);
        }

        /// <summary>
        /// Changing the sort re-sorts the rows already loaded at once, with no new server request.
        /// </summary>
        public AssetListSorting SortBy
        {
            get => _sortBy;
            set
            {
                SetProperty(ref _sortBy, value);
                SortList();
            }
        }

        /// <summary>
        /// Every option gets its translated caption, and the list is ordered by each
        /// AssetListSorting's ToString result. A new array is built on each read.
        /// </summary>
        public AssetListSorting[] SortByOptions => ((AssetListSortingOptions[])Enum.GetValues(typeof(AssetListSortingOptions))).Select(x => new AssetListSorting { Option = x, TranslatedOption = _translationService.Translate(x.ToString()) }).OrderBy(x => x.ToString()).ToArray();
        /// <summary>
        /// A null status sends no status filter. The Id decides between a built-in and a custom
        /// status in BuildSearchCriteria.
        /// </summary>
        public CustomStatus StatusSearchCriteria
        {
            get => _statusSearchCriteria;
            set
            {
                SetProperty(ref _statusSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Shared status list from the main contents, read live on each access.
        /// </summary>
        public List<CustomStatus> StatusTypes => MainContentsViewModel.Statuses;

        public ObservableCollection<TenantIdNameValueObject> Tags => MainContentsViewModel.Tags;
        /// <summary>
        /// Created empty on first read. OnDeleteTag and OnSelectCategory assign whole new
        /// collections so that this setter runs.
        /// </summary>
        public ObservableCollection<TenantIdNameValueObject> TagSearchCriteria
        {
            get { return _tagSearchCriteria ?? (_tagSearchCriteria = new ObservableCollection<TenantIdNameValueObject>()); }
            set
            {
                SetProperty(ref _tagSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The owner choices, filled by LoadOwners and listed under each tenant's corporate contact
        /// name.
        /// </summary>
        public ObservableCollection<IdNameValueObject> Tenants
        {
            get { return _tenants; }
            set { SetProperty(ref _tenants, value); }
        }

        public DateTime? ToCreatedDateSearchCriteria
        {
            get { return _toCreatedDateSearchCriteria; }
            set
            {
                SetProperty(ref _toCreatedDateSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public DateTime? ToDateOfManufactureSearchCriteria
        {
            get { return _toDateOfManufactureSearchCriteria; }
            set
            {
                // A value equal to this date is stored as no upper bound for the date of
                // manufacture.
                if(value == new DateTime(1990, 1, 1))
                {
                    SetProperty(ref _toDateOfManufactureSearchCriteria, null);
                }
                else
                {
                    SetProperty(ref _toDateOfManufactureSearchCriteria, value);
                }
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        public DateTime? ToExpirationDateSearchCriteria
        {
            get { return _toExpirationDateSearchCriteria; }
            set
            {
                SetProperty(ref _toExpirationDateSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Decides whether a successful panel search turns CanSearch off.
        /// </summary>
        public bool TogglePanelOnSearch
        {
            get { return _togglePanelOnSearch; }
            set { SetProperty(ref _togglePanelOnSearch, value); }
        }

        public DateTime? ToInServiceDateSearchCriteria
        {
            get { return _toInServiceDateSearchCriteria; }
            set
            {
                SetProperty(ref _toInServiceDateSearchCriteria, value);
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Example: setting 120 disables the count button and shows the number. Setting null
        /// enables the button and hides the number.
        /// </summary>
        public int? TotalCount
        {
            get => _totalCount;
            set
            {
                SetProperty(ref _totalCount, value);
                // A known total hides the count button and shows the number. A null total shows
                // the button again.
                CanGetTotalCount = !value.HasValue;
                ShowTotalCount = value.HasValue;
            }
        }

        /// <summary>
        /// Example: true disables the button and hides the number. False with a total of 120 keeps
        /// the button disabled and shows 120, while false with no total enables the button.
        /// </summary>
        public bool TotalCountLoading
        {
            get => _totalCountLoading;
            set
            {
                SetProperty(ref _totalCountLoading, value);
                // While a count runs, the button stays disabled. When loading ends it is enabled
                // only if no total arrived.
                CanGetTotalCount = !value && !TotalCount.HasValue;
                ShowTotalCount = !value;
            }
        }

        /// <summary>
        /// Choices for the checked-by filter, filled by LoadUsers.
        /// </summary>
        public ObservableCollection<IdNameValueObject> Users
        {
            get { return _users; }
            set { SetProperty(ref _users, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clears only the location. The owner and the loaded Locations list stay as they are.
        /// </summary>
        public void ClearLocation()
        {
            LocationSearchCriteria = null;
        }

        /// <summary>
        /// The due status filter is never part of the built criteria. A due status chosen on its
        /// own therefore gives false here.
        /// </summary>
        public async Task<bool> HasSearchCriteria()
        {
            // Building criteria also runs the first-time preference load, so this check can fill
            // owner and location filters.
            return (await BuildSearchCriteria()).Items.Any();
        }


        /// <summary>
        /// Owners and users are loaded before the criteria are built. Their failures are handled
        /// inside those methods, so Load carries on with empty lists.
        /// </summary>
        public async void Load()
        {
            // Owners and users are loaded for the Context current at this point. If the
            // dependent-records branch below sets a Context, these two lists are not reloaded for
            // it.
            await LoadOwners();
            await LoadUsers();
            try
            {
                // This call is made for the first-time preference load. Its result is not used
                // here.
                await BuildSearchCriteria();
                // The action comes from the caller or a scan. Only LoadDependentRecords does any
                // work here.
                switch (CurrentAction)
                {
                    case AssetListActions.LoadDependentRecords:
                        // The popup is shown only for this branch and hidden again before the
                        // break.
                        await _loadingService.ShowLoadingPopup(_translationService.Translate("Assets"));

                        // With no context tenants, Context stays as it was.
                        if (ContextTenants != null && ContextTenants.Any())
                        {
                            // A context is chosen only when the user's own tenant is among the
                            // context tenants, and it takes that tenant's display name.
                            var customerContext = ContextTenants.FirstOrDefault(x => x.Id == CurrentUser.TenantId);

                            if (customerContext != null)
                            {
                                Context = IdNameValueObject.CreateNew(CurrentUser.TenantId, customerContext.Name);
                            }
                        }

                        // The status filter is reset to the built-in empty status for this action.
                        StatusSearchCriteria = null;

                        await _loadingService.HideLoadingPopup();
                        break;
                    // Scan actions need no setup here and go straight to the reset below.
                    case AssetListActions.ScanningBarcode:
                        break;
                    case AssetListActions.ScanningChip:
                        break;
                }

                // The action is reset after one pass, so a later Load does not redo the
                // dependent-record setup.
                CurrentAction = AssetListActions.None;
                // DataLoaded fires even though Load itself fetches no assets. Subscribers should
                // not expect new rows.
                DataLoaded();
                CanSearch = true;

                // Preferences are read after the load, so a page size taken from them applies only
                // to searches started later.
                await SetUserPreferences();
            }
            catch (Exception ex)
            {
                // Any failure in the criteria build or the action handling lands here. DataLoaded
                // and the CanSearch change are skipped when that happens.
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        /// <summary>
        /// Async void with no handler of its own, so a failed location fetch is not caught in this
        /// method.
        /// </summary>
        public async void LoadLocations()
        {
            // Changing the owner list always drops the chosen location, because locations belong
            // to one owner.
            LocationSearchCriteria = null;

            if (OwnerSearchCriteria == null)
            {
                // With no owner there are no locations to offer.
                Locations = new ObservableCollection<ILocation>();
            }
            else
            {
                // Locations are fetched under the owner tenant's id, not the context tenant's.
                var result = await _domainServiceProxy
                                    .GetServiceProxy<ILocationDomainService>(_currentSessionService.GetUseConnectedServices())
                                    .GetAll(OwnerSearchCriteria?.Id);

                Locations = new ObservableCollection<ILocation>(result.OrderBy(x => x.Name));
            }
        }

        /// <summary>
        /// On failure the popup is hidden and the error handled, so the caller carries on. Tenants
        /// keeps whatever it held before.
        /// </summary>
        public async Task LoadOwners()
        {
            try
            {
                // A null message shows the popup without a caption, as the other untitled waits
                // here do.
                await _loadingService.ShowLoadingPopup(null);
                // Owner, user and search queries all target the chosen context tenant, and fall
                // back to the user's own tenant.
                var tenantId = Context != null ? Context.Id : CurrentUser.TenantId;
                // An empty criteria object asks for every customer of the tenant.
                var results = await _domainServiceProxy
                            .GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices())
                            .SearchCustomers(tenantId, new SearchCriteria<Tenant>(), true);

                // Owners are listed under their corporate contact name, sorted by name.
                Tenants = new ObservableCollection<IdNameValueObject>(results
                                        .Select(x => IdNameValueObject.CreateNew(x.Id, x.CorporateContact.Name))
                                        .OrderBy(x => x.Name)
                                        .ToArray());

                await _loadingService.HideLoadingPopup();
            }
            catch (Exception ex)
            {
                await _loadingService.HideLoadingPopup();
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        /// <summary>
        /// Follows the same pattern as LoadOwners: errors are handled here, and Users keeps its old
        /// value on failure.
        /// </summary>
        public async Task LoadUsers()
        {
            try
            {
                await _loadingService.ShowLoadingPopup(null);
                // Users come from the context tenant when one is chosen, otherwise from the user's
                // own tenant.
                var tenantId = Context != null ? Context.Id : CurrentUser.TenantId;
                var results = await _domainServiceProxy
                            .GetServiceProxy<IUserDomainService>(_currentSessionService.GetUseConnectedServices())
                            .GetAll(tenantId);

                // Users are shown as "First Last", sorted by that text.
                Users = new ObservableCollection<IdNameValueObject>(results
                                        .Select(x => IdNameValueObject.CreateNew(x.Id, x.FirstName + " " + x.LastName))
                                        .OrderBy(x => x.Name)
                                        .ToArray());

                await _loadingService.HideLoadingPopup();
            }
            catch (Exception ex)
            {
                await _loadingService.HideLoadingPopup();
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        /// <summary>
        /// Only raises CreateNew. The view opens the create screen, and the command's can-execute
        /// check enforces create:asset.
        /// </summary>
        public void OnCreateNew()
        {
            CreateNew();
        }

        /// <summary>
        /// Lookup lists are refreshed before the search. A failure while loading them skips the
        /// search and goes to the handler.
        /// </summary>
        public override async void Refresh()
        {
            try
            {
                await LoadDependentRecords();
                await InternalSearch();
            }
            catch(Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        /// <summary>
        /// Only asks the view to refresh through RefreshRequested. No data is reloaded here.
        /// </summary>
        public void RequestRefresh()
        {
            RefreshRequested();
        }

        /// <summary>
        /// Failures go to the handler and leave _userPreferences null, so the next call tries
        /// again.
        /// </summary>
        public async Task SetUserPreferences()
        {
            try
            {
                // Preferences are fetched only while none are cached. A null result is retried on
                // the next call.
                if (_userPreferences == null)
                {
                    _userPreferences = await _domainServiceProxy
                                .GetServiceProxy<IUserPreferencesDomainService>(_currentSessionService.GetUseConnectedServices())
                                .GetPreferences();

                    if (_userPreferences != null)
                    {
                        // Page size is taken from the user's preferences once, on the first
                        // successful fetch. Until then every page holds 50 rows.
                        _pageSize = _userPreferences.MaximumFetchedRecords;
                    }
                }
            }
            catch(Exception ex)
            {
                // A failed fetch leaves the page size at its current value.
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        public async void Unload()
        {
        }

        /// <summary>
        /// Only criteria and count state are reset. Data keeps the rows already shown.
        /// </summary>
        protected override async void OnClear()
        {
            await _loadingService.ShowLoadingPopup(_translationService.Translate("Assets"));
            ClearSearchCriteria();
            // Clearing marks the list so the next scan or tag search empties it first.
            _isSearching = true;
            // The count button is offered again, though TotalCount keeps its last value.
            CanGetTotalCount = true;
            ShowTotalCount = false;
            await _loadingService.HideLoadingPopup();
        }

        /// <summary>
        /// Deletion happens only after a yes answer. The list is searched again so the removed row
        /// disappears.
        /// </summary>
        protected override async void OnDelete(AssetProjection asset)
        {
            // The confirmation comes before any popup or service call, so a "no" answer changes
            // nothing.
            if (!await _alertService.ShowYesNoQuestion(_translationService.Translate("Areyousureyouwanttodeletethisentry")))
            {
                return;
            }

            try
            {
                await _loadingService.ShowLoadingPopup(_translationService.Translate("Assets"));

                // The delete uses the row's own tenant id, which can differ from the Context
                // tenant that was searched.
                await _domainServiceProxy
                    .GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices())
                    .RemoveById(asset.TenantId, asset.Id);

                // The same filters are run again from page 1, so rows loaded through load more are
                // replaced by the first page.
                await InternalSearch();

                await _loadingService.HideLoadingPopup();

                // Success is shown only after the list has been searched again.
                await _alertService.ShowSuccess(_translationService.Translate("Entrydeletedsuccessfully"));
            }
            catch (Exception ex)
            {
                await _loadingService.HideLoadingPopup();
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        /// <summary>
        /// Runs only the search, with no reload of lookup lists and no count reset of its own
        /// beyond what InternalSearch does.
        /// </summary>
        protected override async void OnRefresh()
        {
            try
            {
                await InternalSearch();
            }
            catch(Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
        }


        /// <summary>
        /// The entry point for the panel's search button. Errors are reported and the popup is
        /// hidden in every case.
        /// </summary>
        protected override async void OnSearch()
        {
            try
            {
                await _loadingService.ShowLoadingPopup(null);

                CanGetTotalCount = true;
                ShowTotalCount = false;

                await InternalSearch();

                // With TogglePanelOnSearch on, a successful search turns off CanSearch. Otherwise
                // the search panel stays available. Scan and tag searches always turn it off in
                // their finally blocks.
                CanSearch = !TogglePanelOnSearch;
            }
            catch(Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
            finally
            {
                await _loadingService.HideLoadingPopup();
            }
        }

        /// <summary>
        /// Runs one request for page 1 and leaves _currentSearchCriteria alone, so load more keeps
        /// paging the previous search. The results are not sorted by SortBy and not filtered by due
        /// status.
        /// </summary>
        protected async void OnSearchByAssetNumberOrSerialNumber()
        {
            await _loadingService.ShowLoadingPopup(null);
            try
            {
                // This search runs on the model field text. An empty value just closes the popup.
                if (string.IsNullOrEmpty(_modelSearchCriteria))
                {
                    await _loadingService.HideLoadingPopup();
                    return;
                }

                // The search uses the context tenant and _pageSize rows.
                await _loadingService.ShowLoadingPopup(_translationService.Translate("Assets"));
                var assets = await _domainServiceProxy
                                                .GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices())
                                                .SearchByNumberOrSerialNumber(Context != null ? Context.Id : CurrentUser.TenantId,
                                                                              _modelSearchCriteria,
                                                                              1,
                                                                              _pageSize,
                                                                              true,
                                                                              false,
                                                                              true,
                                                                              true);

                // Data is replaced, not added to, unlike the barcode and tag scans.
                Data = new ObservableCollection<AssetProjection>(assets.Cast<AssetProjection>());
                // Images are fetched on a background task that is not awaited, so the list appears
                // first and thumbnails fill in later. Exceptions from that task are not observed
                // here.
                var task = Task.Run(() => LoadAssetImages());

                await _loadingService.HideLoadingPopup();
            }
            catch (Exception ex)
            {
                await _loadingService.HideLoadingPopup();
                await _exceptionHandlerService.HandleError(ex);
            }
            finally
            {
                // Single-shot searches always turn CanSearch off, including after an error.
                CanSearch = false;
                await _loadingService.HideLoadingPopup();
            }
        }

        /// <summary>
        /// The count is built from the full criteria, so the due status filter is ignored. Example:
        /// 50 rows fetched and 12 shown after the due filter can still give a total of 50 or more.
        /// </summary>
        protected async Task OnSearchCount()
        {
            try
            {
                await _loadingService.ShowLoadingPopup(null);

                // Loading is set first and the old total cleared, so the button stays disabled
                // during the request. The finally block always ends the loading state, even on
                // error.
                TotalCountLoading = true;
                // On failure TotalCount stays null, so the count button becomes available again.
                TotalCount = null;

                // Paging is not copied into this object, so the count request carries no page
                // number or size.
                var searchCriteria = await BuildProjectionSearchCriteria();
                var result = await _domainServiceProxy
                    .GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices())
                    .SearchCount(Context != null ? Context.Id : CurrentUser.TenantId, searchCriteria, true);

                // Setting a value here disables the count button and shows the number through the
                // TotalCount setter.
                TotalCount = result;
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
            finally
            {
                TotalCountLoading = false;
                await _loadingService.HideLoadingPopup();
            }
        }

        /// <summary>
        /// A null value is dropped at once, before Trim would throw on it.
        /// </summary>
        private void AddChip(string chipId)
        {
            if (chipId == null)
            {
                return;
            }

            // Null, empty or whitespace-only input is ignored and leaves the entry field as typed.
            if (string.IsNullOrEmpty(chipId.Trim()))
            {
                return;
            }

            if (ChipIdSearchCriteria == null)
            {
                // Chip ids are stored upper-cased in both branches.
                ChipIdSearchCriteria = new ObservableCollection<string>(new[] { chipId.ToUpperInvariant() });
                // The entry field is emptied once the first chip is stored.
                CurrentChipId = string.Empty;
                return;
            }

            // The duplicate check compares the raw input, while the stored value is upper-cased.
            if (!ChipIdSearchCriteria.Contains(chipId))
            {
                // The stored value is upper-cased but not trimmed. Example: "ab12 " is kept as
                // "AB12 ", because only the emptiness test trims.
                ChipIdSearchCriteria.Add(chipId.ToUpperInvariant());
            }

            // The entry field is emptied after every accepted chip, whether or not it was already
            // in the list.
            CurrentChipId = string.Empty;
        }

        /// <summary>
        /// Goes through BuildSearchCriteria, so the first call here can also apply the preference
        /// defaults, exactly as a search would.
        /// </summary>
        private async Task<ISearchCriteria<AssetProjection>> BuildProjectionSearchCriteria()
        {
            var result = await BuildSearchCriteria();
            var searchCriteria = new SearchCriteria<AssetProjection>();

            foreach (var criteria in result.Items)
            {
                // Every item is copied into a new criteria object, so the count request never
                // shares state with the paging criteria in _currentSearchCriteria.
                searchCriteria.AddItem(criteria.PropertyName, criteria.Operation, criteria.Value1, criteria.Value2, criteria.Condition, true);
            }

            return searchCriteria;
        }

        /// <summary>
        /// Filters are read from the properties at call time and added in a fixed order. Empty
        /// texts, null picks and unset date ranges add nothing. The result carries no page
        /// settings; InternalSearch and the count set what they need.
        /// </summary>
        private async Task<ISearchCriteria<AssetProjection>> BuildSearchCriteria()
        {
            // The user record is fetched once per view model and then kept. The default owner,
            // location and sub-location filters from the user's preferences are applied only on
            // that first call. Later clears are therefore not refilled.
            if (_user == null)
            {
                // The lookup uses the user's own tenant and email, not the Context tenant.
                var user = await _domainServiceProxy
                                    .GetServiceProxy<IUserDomainService>(_currentSessionService.GetUseConnectedServices())
                                    .GetByEmail(CurrentUser.TenantId, CurrentUser.Email);
                // When the lookup returns null, _user stays null, so the fetch and the preference
                // defaults are tried again on the next build.
                _user = (User)user;

                if (_user != null && _user.Preferences != null)
                {
                    // Each preference stores its value in Name, keyed by Id. An entry with an
                    // empty Name is treated as not set.
                    var defaultOwnerFilter = _user.Preferences.Where(x => x.Id == "DefaultOwnerFilter").FirstOrDefault();

                    if (defaultOwnerFilter != null && !string.IsNullOrEmpty(defaultOwnerFilter.Name))
                    {
                        // The owner id is taken from the preference's Name and looked up as a
                        // tenant.
                        var displayOwner = await _domainServiceProxy
                                    .GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices())
                                    .GetById(defaultOwnerFilter.Name);

                        if (displayOwner != null)
                        {
                            // Setting the owner through its property also enables location
                            // picking.
                            OwnerSearchCriteria = IdNameValueObject.CreateNew(defaultOwnerFilter.Name, ((Tenant)displayOwner).CorporateContact.Name);
                        }

                        // The default location is read only when a default owner exists. It is
                        // then looked up under that owner's id.
                        var defaultLocationFilter = _user.Preferences.Where(x => x.Id == "DefaultLocationFilter").FirstOrDefault();

                        // The location is looked up only if the owner was found, under that
                        // owner's id.
                        if (displayOwner != null && defaultLocationFilter != null && !string.IsNullOrEmpty(defaultLocationFilter.Name))
                        {
                            var displayLocation = await _domainServiceProxy
                                    .GetServiceProxy<ILocationDomainService>(_currentSessionService.GetUseConnectedServices())
                                    .GetById(defaultOwnerFilter.Name, defaultLocationFilter.Name);

                            if (displayLocation != null)
                            {
                                // The location is shown under its own name, with the id taken from
                                // the preference.
                                LocationSearchCriteria = IdNameValueObject.CreateNew(defaultLocationFilter.Name, ((Location)displayLocation).Name);
                            }
                        }

                        // Read only when a non-empty default owner preference exists, even if that
                        // owner was not found.
                        var subLocationFilter = _user.Preferences.Where(x => x.Id == "SubLocationFilter").FirstOrDefault();

                        if (subLocationFilter != null)
                        {
                            // Any Name other than "True" (any case) turns sub-locations off. A
                            // preference entry is needed to change the current value at all.
                            IncludeSubLocationsSearchCriteria = subLocationFilter.Name.Equals(bool.TrueString, StringComparison.InvariantCultureIgnoreCase);
                        }
                    }
                }
            }

            // A fresh object is built on every call. Earlier criteria objects, such as the paging
            // one, are not changed here.
            var searchCriteria = new SearchCriteria<AssetProjection>();

            // Example: "A1" with AssetNumberOperation StartsWith adds the item ("number",
            // StartsWith, "A1"). Null and empty text add nothing.
            if (!string.IsNullOrEmpty(NumberSearchCriteria))
            {
                searchCriteria.AddItem("number", AssetNumberOperation, NumberSearchCriteria);
            }

            if (!string.IsNullOrEmpty(PartNumberSearchCriteria))
            {
                searchCriteria.AddItem("partNumber", PartNumberOperation, PartNumberSearchCriteria);
            }

            if (!string.IsNullOrEmpty(ModelNumberSearchCriteria))
            {
                searchCriteria.AddItem("modelNumber", ModelNumberOperation, ModelNumberSearchCriteria);
            }

            if (!string.IsNullOrEmpty(SerialNumberSearchCriteria))
            {
                searchCriteria.AddItem("serialNumber", SerialNumberOperation, SerialNumberSearchCriteria);
            }

            // Panel barcodes always use StartsWith. The barcode operation cannot be changed from a
            // property.
            if (!string.IsNullOrEmpty(BarcodeSearchCriteria))
            {
                searchCriteria.AddItem("barcode", SearchCriteriaOperation.StartsWith, BarcodeSearchCriteria);
            }

            if (ChipIdSearchCriteria != null && ChipIdSearchCriteria.Any())
            {
                // Chip filtering sends two items: the listed chips must all be present, and the
                // asset must carry chips at all.
                searchCriteria.AddItem("chipId", SearchCriteriaOperation.In, ChipIdSearchCriteria.ToArray());
                searchCriteria.AddItem("chipId", SearchCriteriaOperation.IsNotNull);
            }

            // The description follows the same empty-text rule as the number fields.
            if (!string.IsNullOrEmpty(DescriptionSearchCriteria))
            {
                searchCriteria.AddItem("description", DescriptionOperation, DescriptionSearchCriteria);
            }

            if (TagSearchCriteria != null && TagSearchCriteria.Any())
            {
                // Only the tag ids are sent, so the tenant part of each chosen tag plays no part
                // in the filter.
                var tags = TagSearchCriteria.Select(x => x.Id).ToArray();
                // Tags are filtered the same way as chips: all chosen tag ids must be present, and
                // the asset must carry tags.
                searchCriteria.AddItem("tagIds", SearchCriteriaOperation.In, tags);
                searchCriteria.AddItem("tagIds", SearchCriteriaOperation.IsNotNull);
            }

            // The owner is matched by id with Equal, independent of the Context tenant used for
            // the query itself.
            if (OwnerSearchCriteria != null)
            {
                searchCriteria.AddItem("ownerId", SearchCriteriaOperation.Equal, OwnerSearchCriteria.Id);
            }

            // A location filter is sent only when a location is chosen. Sub-locations decide
            // between a single id and a list of ids.
            if (LocationSearchCriteria != null)
            {
                if (IncludeSubLocationsSearchCriteria)
                {
                    // Child locations are looked up under the owner's id. This step reads
                    // OwnerSearchCriteria.Id, so it needs an owner as well as a location.
                    var children = (await _domainServiceProxy
                                        .GetServiceProxy<ILocationDomainService>(_currentSessionService.GetUseConnectedServices())
                                        .GetAllChildren(OwnerSearchCriteria.Id, LocationSearchCriteria.Id)
                                    ).Select(x => x.Id).ToList();

                    // The chosen location is added to its own children, so assets placed directly
                    // on it also match. Distinct below drops it if the service already returned
                    // it.
                    children.Add(LocationSearchCriteria.Id);

                    // Example: a location with children C1 and C2 sends In [C1, C2, L], where L is
                    // the chosen location.
                    if (children != null && children.Any())
                    {
                        searchCriteria.AddItem("locationId", SearchCriteriaOperation.In, children.Distinct().ToArray());
                    }
                }
                else
                {
                    // Without sub-locations only assets placed directly on the chosen location
                    // match.
                    searchCriteria.AddItem("locationId", SearchCriteriaOperation.Equal, LocationSearchCriteria.Id);
                }
            }

            // The manufacturer is matched by id with Equal.
            if (ManufacturerSearchCriteria != null)
            {
                searchCriteria.AddItem("manufacturerId", SearchCriteriaOperation.Equal, ManufacturerSearchCriteria.Id);
            }

            // IsDefined with a string compares member names case-sensitively, so an id must spell
            // an AssetStatusType name exactly to count as built in.
            if (StatusSearchCriteria != null)
            {
                // A status whose id names an AssetStatusType member is a built-in status. It
                // matches assets whose currentStatus has that id and that carry no custom status.
                // Any other id is compared with customStatusId alone.
                if (!Enum.IsDefined(typeof(AssetStatusType), StatusSearchCriteria.Id))
                {
                    searchCriteria.AddItem("customStatusId", SearchCriteriaOperation.Equal, StatusSearchCriteria.Id);
                }
                else
                {
                    // Both items are added for a built-in status, so an asset carrying a custom
                    // status never matches a built-in one.
                    searchCriteria.AddItem("customStatusId", SearchCriteriaOperation.IsNull);
                    searchCriteria.AddItem("currentStatus", SearchCriteriaOperation.Equal, StatusSearchCriteria.Id);
                }
            }

            // A range is sent when either end is set. The missing end goes through as null inside
            // the Between item.
            if (OneHasValue(FromCreatedDateSearchCriteria, ToCreatedDateSearchCriteria))
            {
                // Example: only a start set sends Between(start, null). Only an end set sends
                // Between(null, end).
                searchCriteria.AddItem("createdDate", SearchCriteriaOperation.Between, FromCreatedDateSearchCriteria, ToCreatedDateSearchCriteria);
            }

            if (OneHasValue(FromDateOfManufactureSearchCriteria, ToDateOfManufactureSearchCriteria))
            {
                searchCriteria.AddItem("dateOfManufacture", SearchCriteriaOperation.Between, FromDateOfManufactureSearchCriteria, ToDateOfManufactureSearchCriteria);
            }

            if (OneHasValue(FromExpirationDateSearchCriteria, ToExpirationDateSearchCriteria))
            {
                searchCriteria.AddItem("expiryDate", SearchCriteriaOperation.Between, FromExpirationDateSearchCriteria, ToExpirationDateSearchCriteria);
            }

            if (OneHasValue(FromInServiceDateSearchCriteria, ToInServiceDateSearchCriteria))
            {
                searchCriteria.AddItem("inServiceDate", SearchCriteriaOperation.Between, FromInServiceDateSearchCriteria, ToInServiceDateSearchCriteria);
            }

            // The attribute value is ignored when no attribute is chosen.
            if (AttributesSearchCriteria != null)
            {
                searchCriteria.AddItem("attributes.id", SearchCriteriaOperation.Equal, AttributesSearchCriteria.Id);

                if (AttributeValueSearchCriteria != null)
                {
                    searchCriteria.AddItem("attributes.value", SearchCriteriaOperation.Equal, AttributeValueSearchCriteria);
                }
            }

            if (CheckOperationTypeCriteria.HasValue)
            {
                // Check-in/out items skip property validation (nested members). They are not copied into
                // projection criteria: BuildProjectionSearchCriteria passes true for every item in
                // that argument position.
                searchCriteria.AddItem("assetCheckInOut.operationType", SearchCriteriaOperation.Equal, CheckOperationTypeCriteria.Value, null, SearchCriteriaCondition.And, ignorePropertyValidation: true);
            }
            // Uses the same validation bypass as the check-in/out operation item.
            if (CheckedByCriteria != null)
            {
                searchCriteria.AddItem("assetCheckInOut.checkedBy.id", SearchCriteriaOperation.Equal, CheckedByCriteria.Id, null, SearchCriteriaCondition.And, ignorePropertyValidation: true);
            }

            // The item order above has no meaning to callers. Paging is set afterwards by
            // InternalSearch.
            return searchCriteria;
        }

        /// <summary>
        /// Load more needs rows that form whole pages. Null or empty Data disables it.
        /// </summary>
        private bool CanLoadMoreItems()
        {
            if (Data == null)
            {
                return false;
            }

            if (Data.Count == 0)
            {
                return false;
            }

            // A page that came back full means the server may hold more rows, so "load more" stays
            // enabled only then. With a page size of 50, 100 rows enables it; 73 rows or 0 rows
            // disables it.
            if (Data.Count % _pageSize != 0)
            {
                // Example: with a page size of 50, 73 rows give a remainder of 23, so load more is
                // disabled.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every reset goes through a setter, so each raises its notification and most refresh the
        /// search command. Context, SortBy, AttributeValueSearchCriteria and Data are left
        /// untouched.
        /// </summary>
        private void ClearSearchCriteria()
        {
            NumberSearchCriteria = string.Empty;
            IsAssetNumberExactMatch = false;
            AssetNumberOperation = SearchCriteriaOperation.StartsWith;
            SerialNumberSearchCriteria = string.Empty;
            IsSerialNumberExactMatch = false;
            SerialNumberOperation = SearchCriteriaOperation.StartsWith;
            BarcodeSearchCriteria = string.Empty;
            ChipIdSearchCriteria = new ObservableCollection<string>();
            TagSearchCriteria = new ObservableCollection<TenantIdNameValueObject>();
            DescriptionSearchCriteria = string.Empty;
            // Clearing the owner also disables location picking through the owner setter, and the
            // location is cleared next.
            OwnerSearchCriteria = null;
            LocationSearchCriteria = null;
            StatusSearchCriteria = null;
            AssetScheduleDueStatusSearchCriteria = null;
            FromInServiceDateSearchCriteria = null;
            ToInServiceDateSearchCriteria = null;
            FromCreatedDateSearchCriteria = null;
            ToCreatedDateSearchCriteria = null;
            FromDateOfManufactureSearchCriteria = null;
            ToDateOfManufactureSearchCriteria = null;
            FromExpirationDateSearchCriteria = null;
            ToExpirationDateSearchCriteria = null;
            ManufacturerSearchCriteria = null;
            PartNumberSearchCriteria = string.Empty;
            IsPartNumberExactMatch = false;
            PartNumberOperation = SearchCriteriaOperation.StartsWith;
            ModelNumberSearchCriteria = string.Empty;
            IsModelNumberExactMatch = false;
            ModelNumberOperation = SearchCriteriaOperation.StartsWith;
            // Sub-locations are switched off with the location, so a later location pick starts as
            // an exact match.
            IncludeSubLocationsSearchCriteria = false;
            AttributesSearchCriteria = null;
            CheckOperationTypeCriteria = null;
            CheckedByCriteria = null;
        }

        /// <summary>
        /// Removal needs the exact stored text, which AddChip upper-cased. Example: "ab12" does not
        /// remove a stored "AB12".
        /// </summary>
        private void DeleteChip(string chipId)
        {
            if (ChipIdSearchCriteria == null)
            {
                return;
            }

            if (!ChipIdSearchCriteria.Contains(chipId))
            {
                return;
            }

            ChipIdSearchCriteria.Remove(chipId);
        }

        /// <summary>
        /// The result keeps the row order of Data, not the order in which items were selected.
        /// </summary>
        private ObservableCollection<IAssetProjection> GetAssetSelectedItem()
        {
            // The selection is intersected with the current rows, so items no longer in Data are
            // not passed on.
            return new ObservableCollection<IAssetProjection>(Data.Where(x => SelectedItems.Contains(x)));
        }

        /// <summary>
        /// Uses the context tenant when one is chosen, otherwise the user's own tenant.
        /// </summary>
        private string GetFolderName()
        {
            var customerId = Context?.Id ?? CurrentUser.TenantId;
            // The folder name is the part of the tenant id after its last colon, padded to three
            // digits. "x:7" gives "007" and "x:1234" stays "1234". An id with no colon is used
            // whole.
            var folderId = customerId.Substring(customerId.LastIndexOf(':') + 1);

            if (folderId.Length < 3)
            {
                folderId = folderId.PadLeft(3, '0');
            }

            return folderId;
        }

        /// <summary>
        /// Exceptions pass to the caller, which handles them. The criteria are built before the
        /// first request, so preference defaults apply to it.
        /// </summary>
        private async Task InternalSearch()
        {
            await _loadingService.ShowLoadingPopup(_translationService.Translate("Assets"));

            CanGetTotalCount = true;
            ShowTotalCount = false;

            // Marks the list as holding full-search results, so the next scan empties Data first.
            _isSearching = true;
            _currentSearchCriteria = await BuildSearchCriteria();
            // Paging restarts at page 1 with the current page size. OnSearchMore moves on from
            // here.
            _currentSearchCriteria.PageSize = _pageSize;
            _currentSearchCriteria.PageNumber = 1;
            // Assets are fetched for the context tenant, or the user's own tenant when there is
            // none.
            var assets = await _domainServiceProxy
                                                .GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices())
                                                .Project(Context != null ? Context.Id : CurrentUser.TenantId, _currentSearchCriteria, true);

            // The due-status filter is not sent to the server. It runs on the page already
            // fetched, so Data can end up shorter than the page size. Example: 50 rows fetched and
            // 12 match, so 12 are shown and CanLoadMoreItems returns false.
            if (AssetScheduleDueStatusSearchCriteria.HasValue)
            {
                var assetsFiltered = assets.Where(x => x.NextDueStatus.HasValue && x.NextDueStatus.Value == AssetScheduleDueStatusSearchCriteria.Value).ToArray();
                Data = new ObservableCollection<AssetProjection>(assetsFiltered.Cast<AssetProjection>());
            }
            else
            {
                Data = new ObservableCollection<AssetProjection>(assets.Cast<AssetProjection>());
            }

            // Sorting happens after the due status filter, so it works only on the rows that are
            // shown.
            SortList();

            // Images load after the rows are shown. The task is not awaited.
            var BackgroundTask = Task.Run(() => LoadAssetImages());
            await _loadingService.HideLoadingPopup();
        }

        /// <summary>
        /// Runs on a background task started by each search. Each call walks the current rows from
        /// the start.
        /// </summary>
        private async Task LoadAssetImages()
        {
            // Each image is fetched one at a time, in list order. The loop reads Data on every
            // pass, so a list replaced meanwhile is the one that gets filled.
            for (int i = 0; i < Data.Count; i++)
            {
                // Rows without an image, or with no internal file name, are skipped and keep no
                // ImageBytes.
                if (Data[i].Image != null && !string.IsNullOrEmpty(Data[i].Image.InternalName))
                {
                    // Files are looked up by the row's own tenant id and the image's internal
                    // name.
                    var file = await _domainServiceProxy
                                .GetServiceProxy<IFileDomainService>(_currentSessionService.GetUseConnectedServices())
                                .GetFileByName(Data[i].TenantId, Data[i].Image.InternalName);

                    // A missing file leaves ImageBytes as it was.
                    if (file != null)
                    {
                        Data[i].ImageBytes = file.Contents;
                    }
                }
            }
        }

        private async Task LoadDependentRecords()
        {
            // The caches are cleared first so the reloads below hit the service.
            _domainServiceProxy.GetServiceProxy<IAttributeDomainService>(_currentSessionService.GetUseConnectedServices()).ClearCache();
            // The tenant, manufacturer and tag caches are cleared the same way, one service at a
            // time.
            _domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices()).ClearCache();
            _domainServiceProxy.GetServiceProxy<IManufacturerDomainService>(_currentSessionService.GetUseConnectedServices()).ClearCache();
            _domainServiceProxy.GetServiceProxy<ITagDomainService>(_currentSessionService.GetUseConnectedServices()).ClearCache();

            #region Load Tags

            // Each list is reloaded only when it is empty. An already filled list keeps its
            // contents after the cache is cleared.
            if (Tags == null || !Tags.Any())
            {
                // Tags are fetched with the flag true, the same argument passed when manufacturers
                // are fetched.
                var tags = await _domainServiceProxy
                                    .GetServiceProxy<ITagDomainService>(_currentSessionService.GetUseConnectedServices())
                                    .GetAll(true);
                // Tags loaded here are all stamped with the current user's tenant id, not the
                // tag's own.
                MainContentsViewModel.Tags = new ObservableCollection<TenantIdNameValueObject>(tags.Select(x => TenantIdNameValueObject.CreateNew(x.Id, x.Name, CurrentUser.TenantId)).OrderBy(x => x.Name).ToArray());
                OnPropertyChanged(nameof(Tags));
            }

            #endregion

            #region Load Manufacturers

            if (Manufacturers == null || !Manufacturers.Any())
            {
                var manufacturers = await _domainServiceProxy
                            .GetServiceProxy<IManufacturerDomainService>(_currentSessionService.GetUseConnectedServices())
                            .GetAll(true);
                // Manufacturers are stored by id and name, sorted by name, and bindings are told
                // the list changed.
                MainContentsViewModel.Manufacturers = new ObservableCollection<IdNameValueObject>(manufacturers.Select(x => IdNameValueObject.CreateNew(x.Id, x.Name)).OrderBy(x => x.Name).ToArray());
                OnPropertyChanged(nameof(Manufacturers));
            }

            #endregion

            #region Load Tenants

            if (Tenants == null || !Tenants.Any())
            {
                // All tenants are fetched with no filter and listed under their corporate contact
                // names.
                var tenants = await _domainServiceProxy
                            .GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices())
                            .GetAll();
                // Tenants are stored in AllTenants, while the check above reads Tenants.
                MainContentsViewModel.AllTenants = new ObservableCollection<IdNameValueObject>(tenants.Select(x => IdNameValueObject.CreateNew(x.Id, x.CorporateContact.Name)).OrderBy(x => x.Name).ToArray());
                OnPropertyChanged(nameof(Tenants));
            }

            #endregion

        }

        /// <summary>
        /// Nothing happens with no rows. Otherwise AddAssetToMyList is raised once per row, in list
        /// order.
        /// </summary>
        private async void OnAddAllAssetsToMyList()
        {
            if (Data == null || Data.Count == 0)
            {
                return;
            }

            await _loadingService.ShowLoadingPopup(_translationService.Translate("Assets"));
            foreach (var item in Data)
            {
                // Each row must implement IAsset or this cast throws.
                var asset = (IAsset)item;
                AddAssetToMyList(asset);
            }

            await _loadingService.HideLoadingPopup();
        }

        /// <summary>
        /// Raises the event for a single row. The view decides how the asset joins the list.
        /// </summary>
        private void OnAddAssetToMyList(IAssetProjection asset)
        {
            AddAssetToMyList(asset);
        }

        /// <summary>
        /// Each modal handler below passes only selected rows still present in Data.
        /// </summary>
        private void OnApplyAssetTemplateCommand()
        {
            ApplyAssetTemplateModal(GetAssetSelectedItem());
        }

        private void OnApplyAttachmentsCommand()
        {
            ApplyAttachmentsModal(GetAssetSelectedItem());
        }

        private void OnBeginContinueWorkflowCommand()
        {
            BeginContinueWorkflowModal(GetAssetSelectedItem());
        }

        private void OnCheckInOutCommand()
        {
            CheckInOutModal(GetAssetSelectedItem());
        }

        private void OnClearAssetScheduleDueStatus()
        {
            AssetScheduleDueStatusSearchCriteria = null;
        }

        private void OnClearAttribute()
        {
            AttributesSearchCriteria = null;
        }

        private void OnClearCheckedBy()
        {
            CheckedByCriteria = null;
        }

        private void OnClearCheckOperationType()
        {
            CheckOperationTypeCriteria = null;
        }

        private void OnClearFromDateOfManufactureSearchCriteria()
        {
            FromDateOfManufactureSearchCriteria = null;
        }

        private void OnClearFromExpirationDateSearchCriteria()
        {
            FromExpirationDateSearchCriteria = null;
        }

        private void OnClearFromInServiceDateSearchCriteria()
        {
            FromInServiceDateSearchCriteria = null;
        }

        private void OnClearManufacturer()
        {
            ManufacturerSearchCriteria = null;
        }

        /// <summary>
        /// Locations belong to an owner, so the location is cleared along with it.
        /// </summary>
        private void OnClearOwnerSearchCriteria()
        {
            OwnerSearchCriteria = null;
            LocationSearchCriteria = null;
        }

        private void OnClearStatus()
        {
            StatusSearchCriteria = null;
        }

        /// <summary>
        /// A new empty collection is assigned, so the setter notifies and refreshes the search
        /// command.
        /// </summary>
        private void OnClearTag()
        {
            TagSearchCriteria = new ObservableCollection<TenantIdNameValueObject>();
        }

        private void OnClearToDateOfManufactureSearchCriteria()
        {
            ToDateOfManufactureSearchCriteria = null;
        }

        private void OnClearToExpirationDateSearchCriteria()
        {
            ToExpirationDateSearchCriteria = null;
        }

        private void OnClearToInServiceDateSearchCriteria()
        {
            ToInServiceDateSearchCriteria = null;
        }

        /// <summary>
        /// Matching uses the tag objects' own equality. A tag not in the filter leaves it
        /// unchanged.
        /// </summary>
        private void OnDeleteTag(TenantIdNameValueObject tag)
        {
            if (TagSearchCriteria != null && TagSearchCriteria.Any())
            {
                if (TagSearchCriteria.Contains(tag))
                {
                    var items = TagSearchCriteria.ToList();
                    items.Remove(tag);
                    // A new collection is assigned so the setter raises change notification and
                    // updates the search command.
                    TagSearchCriteria = items.Any() ? new ObservableCollection<TenantIdNameValueObject>(items.ToArray()) : new ObservableCollection<TenantIdNameValueObject>();
                }
            }
        }

        private void OnEditAssetProperties()
        {
            EditAssetPropertiesModal(GetAssetSelectedItem());
        }

        /// <summary>
        /// Example: (null, a date) gives true and (null, null) gives false, so a range is sent once
        /// either end is set.
        /// </summary>
        private bool OneHasValue(DateTime? fromDate, DateTime? toDate)
        {
            return fromDate.HasValue || toDate.HasValue;
        }

        private void OnFillForms()
        {
            FillFormModal(GetAssetSelectedItem());
        }

        /// <summary>
        /// The sheet offers two actions besides Cancel. Any other answer, including Cancel, does
        /// nothing.
        /// </summary>
        private async void OnMoreActions()
        {
            var action = await _notificationService.ShowActionSheet(
                                    _translationService.Translate("MoreActions"),
                                    _translationService.Translate("Cancel"),
                                    null,
                                    _translationService.Translate("AddAllToMyList"),
                                    _translationService.Translate("TotalCount"));

            // The chosen button is identified by its translated caption, so each caption must
            // match the text passed to the sheet.
            if (action.Equals(_translationService.Translate("AddAllToMyList")))
            {
                // OnAddAllAssetsToMyList is async void, so this call does not wait for it to
                // finish.
                OnAddAllAssetsToMyList();
            }

            if (action.Equals(_translationService.Translate("TotalCount")))
            {
                // The count is awaited before the message, so the message shows the new total, or
                // an empty number if the count failed.
                await OnSearchCount();
                // The total is shown with thousands separators, for example 12345 as "12,345" in
                // an English culture.
                await _alertService.ShowMessage(_translationService.Translate("TotalCount"), $"{_translationService.Translate("TotalCount")}: {TotalCount:n0}");
            }
        }

        private void OnReorder()
        {
            ApplyReorderModal(GetAssetSelectedItem());
        }

        /// <summary>
        /// CurrentAction is set before reading. A null or empty barcode runs no search and leaves
        /// the action at ScanningBarcode.
        /// </summary>
        private async void OnScanBarcode()
        {
            CurrentAction = AssetListActions.ScanningBarcode;
            var barcode = await _barcodeReaderService.Read();

            if (!string.IsNullOrEmpty(barcode))
            {
                OnSearchByBarcode(barcode);
            }
        }

        /// <summary>
        /// The ScanChip event is synchronous, so the popup covers only the event call. The view
        /// reports tags back through the tag search command.
        /// </summary>
        private async void OnScanChip()
        {
            await _loadingService.ShowLoadingPopup(null);
            CurrentAction = AssetListActions.ScanningChip;
            ScanChip();
            await _loadingService.HideLoadingPopup();
        }

        /// <summary>
        /// The barcode must match exactly. Results are added to the rows already shown rather than
        /// replacing them.
        /// </summary>
        private async void OnSearchByBarcode(string barcode)
        {
            await _loadingService.ShowLoadingPopup(null);
            try
            {
                await _loadingService.ShowLoadingPopup(_translationService.Translate("Assets"));
                if (string.IsNullOrEmpty(barcode))
                {
                    await _loadingService.HideLoadingPopup();
                    return;
                }

                // A null list is created first, so Clear and Concat below have rows to work on.
                if (Data == null)
                {
                    Data = new ObservableCollection<AssetProjection>();
                }

                // A barcode search replaces _currentSearchCriteria with an exact barcode match.
                // "Load more" then pages through this barcode and not the panel filters.
                _currentSearchCriteria = new SearchCriteria<AssetProjection>();
                // Example: a scanned "AB" matches only "AB", unlike the StartsWith match of the
                // panel search.
                _currentSearchCriteria.AddItem("barcode", SearchCriteriaOperation.Equal, barcode);
                _currentSearchCriteria.PageSize = _pageSize;
                _currentSearchCriteria.PageNumber = 1;

                // _isSearching is set by a full search and by Clear. It marks the list as holding
                // results from another kind of search, so the first scan after it empties the
                // list. A later scan leaves that flag false.
                if (_isSearching)
                {
                    _isSearching = false;
                    Data.Clear();
                }

                // Page 1 is requested with _pageSize rows, the same size load more uses
                // afterwards.
                var assets = await _domainServiceProxy
                                    .GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices())
                                    .Project(Context != null ? Context.Id : CurrentUser.TenantId, _currentSearchCriteria, true);

                // The scanned assets join those of earlier scans; one already listed is not added again.
                Data = new ObservableCollection<AssetProjection>(Data.Concat(assets.Cast<AssetProjection>().Where(n => Data.All(x => x.Id != n.Id))));
                var task = Task.Run(() => LoadAssetImages());
                // GPS stamping runs in the background and is not awaited. The list is shown
                // without waiting for the location fix or the asset updates.
                Task updateAssetCoordinates = Task.Run(() => UpdateAssetCoordinates(CurrentUser.TenantId, assets, "Barcode"));

                // The combined rows are sorted by the current SortBy option.
                SortList();
                await _loadingService.HideLoadingPopup();
            }
            catch (Exception ex)
            {
                await _loadingService.HideLoadingPopup();
                await _exceptionHandlerService.HandleError(ex);
            }
            finally
            {
                // Every scan turns CanSearch off, whether it found assets or failed.
                CanSearch = false;
                await _loadingService.HideLoadingPopup();
            }
        }

        /// <summary>
        /// The view passes one or more tag values. Null or an empty array only closes the popup.
        /// </summary>
        private async void OnSearchByTag(params string[] tag)
        {
            await _loadingService.ShowLoadingPopup(null);
            try
            {
                if (tag == null || !tag.Any())
                {
                    await _loadingService.HideLoadingPopup();
                    return;
                }

                if (Data == null)
                {
                    Data = new ObservableCollection<AssetProjection>();
                }

                if (_isSearching)
                {
                    _isSearching = false;
                    Data.Clear();
                }

                // A local criteria object is built for this query alone.
                var aggregateCriteria = new SearchCriteria<AssetProjection>();

                // Scanned tag values are matched against chipId. The criteria object is local, so
                // "load more" keeps paging the previous search.
                aggregateCriteria.AddItem("chipId", SearchCriteriaOperation.In, tag);
                aggregateCriteria.AddItem("chipId", SearchCriteriaOperation.IsNotNull);

                // The tag query passes two more flags to Project than the other searches here.
                var assets = await _domainServiceProxy
                                    .GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices())
                                    .Project(Context != null ? Context.Id : CurrentUser.TenantId, aggregateCriteria, true, false, true);

                // Example: rows A and B with results A and C give A, B, C. A is not added twice.
                Data = new ObservableCollection<AssetProjection>(Data.Concat(assets.Cast<AssetProjection>().Where(n => Data.All(x => x.Id != n.Id))));
                var task = Task.Run(() => LoadAssetImages());
                // Tag scans record their GPS position under the operation name "ChipID"; barcode
                // scans use "Barcode".
                Task updateAssetCoordinates = Task.Run(() => UpdateAssetCoordinates(CurrentUser.TenantId, assets, "ChipID"));
                // Sorting runs on the combined rows, so earlier scans are re-sorted too.
                SortList();
                await _loadingService.HideLoadingPopup();
            }
            catch (Exception ex)
            {
                await _loadingService.HideLoadingPopup();
                await _exceptionHandlerService.HandleError(ex);
            }
            finally
            {
                CanSearch = false;
                await _loadingService.HideLoadingPopup();
            }
        }

        /// <summary>
        /// Needs a search or barcode scan to have run first, because it pages
        /// _currentSearchCriteria. An error goes to the handler.
        /// </summary>
        private async void OnSearchMore()
        {
            await _loadingService.ShowLoadingPopup(null);
            try
            {
                // A second tap while a page is loading is ignored. The finally block clears the
                // flag.
                if (_isLoadingMore)
                {
                    await _loadingService.HideLoadingPopup();
                    return;
                }
                // Set only after the guard check. The finally block clears it even when the
                // request fails.
                _isLoadingMore = true;
                await _loadingService.ShowLoadingPopup(_translationService.Translate("Assets"));
                // Marks the list as full-search results again, so a following scan empties it
                // first.
                _isSearching = true;
                _currentSearchCriteria.PageSize = _pageSize;
                // The next page number comes from how many rows are already shown. With 100 rows
                // and a page size of 50 it is 100 / 50 + 1 = 3. This holds only while Data holds
                // whole pages. If Data is null the page number becomes null.
                _currentSearchCriteria.PageNumber = (Data?.Count / _currentSearchCriteria.PageSize) + 1;
                var assets = await _domainServiceProxy
                                    .GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices())
                                    .Project(Context != null ? Context.Id : CurrentUser.TenantId, _currentSearchCriteria, true);

                // The next page is added after the rows already shown.
                Data = new ObservableCollection<AssetProjection>((Data ?? new ObservableCollection<AssetProjection>()).Concat(assets.Cast<AssetProjection>()));
                // Images are loaded again for every row, including those from earlier pages.
                var task = Task.Run(() => LoadAssetImages());

                // Fires after each page is added, so listeners see every growth of the list.
                DataLoaded();
                await _loadingService.HideLoadingPopup();
            }
            catch(Exception ex)
            {
                await _loadingService.HideLoadingPopup();
                await _exceptionHandlerService.HandleError(ex);
            }
            finally
            {
                await _loadingService.HideLoadingPopup();
                _isLoadingMore = false;
                await _loadingService.HideLoadingPopup();
                // Load more also turns CanSearch off, like the scans and the single-field search.
                CanSearch = false;
            }
        }

        /// <summary>
        /// New tags are added to the current filter and never replace it. Only OnClearTag and
        /// OnDeleteTag remove tags.
        /// </summary>
        private async void OnSelectCategory()
        {
            Tag[] tags = await SelectCategory();

            // A cancelled picker returns null and leaves the tag filter unchanged.
            if (tags == null)
            {
                return;
            }

            if (TagSearchCriteria == null)
            {
                // Chosen tags keep their own tenant ids here. The tag lookup list uses the user's
                // tenant.
                TagSearchCriteria = new ObservableCollection<TenantIdNameValueObject>(tags.Select(x => TenantIdNameValueObject.CreateNew(x.Id, x.Name, x.TenantId)).ToArray());
            }
            else
            {
                var currentCategories = TagSearchCriteria.ToList();

                foreach (var tag in tags)
                {
                    var ivo = TenantIdNameValueObject.CreateNew(tag.Id, tag.Name, tag.TenantId);

                    // The duplicate check relies on value equality of TenantIdNameValueObject.
                    // Tags already chosen are not added twice.
                    if (!currentCategories.Contains(ivo))
                    {
                        currentCategories.Add(ivo);
                    }
                }

                // A new collection is assigned, so the setter notifies and refreshes the search
                // command.
                TagSearchCriteria = new ObservableCollection<TenantIdNameValueObject>(currentCategories.ToArray());
            }
        }

        /// <summary>
        /// Does nothing without an owner. A cancelled pick leaves the current location as it was.
        /// </summary>
        private async void OnSelectLocation()
        {
            // Location picking needs an owner, since locations are loaded per owner.
            if (OwnerSearchCriteria == null)
            {
                return;
            }
            // The current location id goes first so the picker can start from it. The owner id
            // goes second.
            Location location = await SelectLocation(LocationSearchCriteria?.Id, OwnerSearchCriteria.Id);

            if (location != null)
            {
                LocationSearchCriteria = IdNameValueObject.CreateNew(location.Id, location.Name);
            }
        }

        /// <summary>
        /// Fills in each asset attribute's definition, trying the shared attribute list before the
        /// service. Null assets and null attribute lists are skipped.
        /// </summary>
        private async Task ResolveAttributesReferences(IAsset[] assets)
        {
            foreach (var asset in assets)
            {
                if (asset != null && asset.Attributes != null)
                {
                    foreach (var assetAttribute in asset.Attributes)
                    {
                        // Only attributes not yet resolved are looked up. The tenant's cached list
                        // is checked before calling the service.
                        if (assetAttribute.Attribute == null)
                        {
                            var inTenant = MainContentsViewModel.Attributes.FirstOrDefault(n => n.Id == assetAttribute.Id);

                            if (inTenant == null)
                            {
                                inTenant = (TESSALink.Model.Attributes.Attribute) await _domainServiceProxy
                                                    .GetServiceProxy<IAttributeDomainService>(_currentSessionService.GetUseConnectedServices())
                                                    .GetById(assetAttribute.Id);
                            }

                            // A definition that is not found leaves the attribute null, so a later
                            // call looks it up again.
                            assetAttribute.Attribute = inTenant;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sorting is always ascending. Example: CreatedDate puts the oldest asset first.
        /// </summary>
        private void SortList()
        {
            // With no sort chosen, rows keep the server's order.
            if (Data == null || SortBy == null)
            {
                return;
            }

            switch (SortBy.Option)
            {
                // Options without a case here also keep the server's order.
                default:
                    break;
                case AssetListSortingOptions.AssetNumber:
                    // Sorting replaces Data with a new collection rather than reordering it in
                    // place.
                    Data = new ObservableCollection<AssetProjection>(Data.OrderBy(x => x.Number));
                    break;
                case AssetListSortingOptions.SerialNumber:
                    Data = new ObservableCollection<AssetProjection>(Data.OrderBy(x => x.SerialNumber));
                    break;
                case AssetListSortingOptions.CreatedDate:
                    Data = new ObservableCollection<AssetProjection>(Data.OrderBy(x => x.CreationDate));
                    break;
                case AssetListSortingOptions.NextFormDueDate:
                    Data = new ObservableCollection<AssetProjection>(Data.OrderBy(x => x.NextDueDate));
                    break;
            }
        }

        /// <summary>
        /// Asks for one GPS position with the session's accuracy setting and writes it to every
        /// asset in this scan's results.
        /// </summary>
        private async Task UpdateAssetCoordinates(string tenantId, IAssetProjection[] assets, string operation)
        {
            GpsCoordinate gpsCoordinates = null;
            // A failed or denied location request is swallowed. It leaves gpsCoordinates null, so
            // no asset is updated and no event is tracked.
            try
            {
                gpsCoordinates = await _gpsCoordinatesService.GetCurrent(_currentSessionService.GetGeolocationAccuracy());
            }
            catch (Exception) { }

            // No position, or no assets, means no updates and no tracking event.
            if (gpsCoordinates != null && assets.Any())
            {
                // Every scanned asset is sent back to the server with the same coordinates, one
                // Update call each. Each element must be an Asset at runtime or the loop throws.
                foreach (Asset asset in assets)
                {
                    // Each asset's coordinates are set in memory first and then sent back through
                    // Update.
                    asset.SetCoordinates(gpsCoordinates.Latitude, gpsCoordinates.Longitude);
                    // The Update result is discarded. A failing Update ends the loop, and later
                    // assets keep their old coordinates.
                    _ = await _domainServiceProxy
                                .GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices())
                                .Update(asset.TenantId, asset.Id, asset, false, true, true);
                }

                // One tracking event is sent per scan, not per asset. The asset count goes in as a
                // metric, so three matched assets give a count of 3.
                _instrumentation.TrackEvent("GPS Collection", new Dictionary<string, string>()
                    {
                        { "Operation", operation },
                        { "Tenant Id", tenantId },
                    }, new Dictionary<string, double>
                    {
                        { "Asset Count", assets.Length }
                    });
            }
        }

        #endregion

        #region Legacy

        /// <summary>
        /// The interface sees the base search command through this explicit member.
        /// </summary>
        RelayCommand IAssetListViewModel.SearchCommand { get { return base.SearchCommand; } }

        #endregion
    }
}
