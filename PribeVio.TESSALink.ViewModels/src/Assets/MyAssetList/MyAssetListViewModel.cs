/*
 * Keeps the user's "My List" of assets: OriginalData holds the whole list and Data holds the rows
 * shown. Filters, a number or serial search, or a reset rebuild Data from OriginalData.
 * SearchByBarcode and SearchByTag add assets by querying the asset domain service, skip ids
 * already shown and raise AddAssetToMyList. They then load images and stamp the device's GPS
 * position on the found assets in tasks that are not awaited. Load and Refresh refetch every
 * listed id and reset all filters, and removal drops assets from OriginalData before Data is
 * rebuilt from it. Bulk actions such as templates, attachments, workflows, forms, check-in/out and
 * reorder raise events that carry a copy of every row in Data, and handlers attached to those
 * events open the dialogs.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Mobile.Barcode;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Services;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Custom;
using PribeVio.TESSALink.ViewModels.Login;
using PribeVio.TESSALink.ViewModels.MainContents;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Assets.MyAssetList
{
    
    public class MyAssetListViewModel : ListViewModel<Asset>, IMyAssetListViewModel
    {
        private readonly IAlertService              _alertService;
        private readonly IApplicationManager        _applicationManager;
        private readonly IBarcodeReaderService      _barcodeReaderService;
        private readonly ICurrentSessionService     _currentSessionService;
        private readonly IDomainServiceProxy        _domainServiceProxy;
        private readonly IExceptionHandlerService   _exceptionHandlerService;
        private readonly IGeolocationService        _gpsCoordinatesService;
        private readonly ILoadingService            _loadingService;
        private readonly ITranslationService        _translationService;

        /// <summary>
        /// Optional due-status filter; when set, OnFilter keeps only assets whose NextDueStatus has
        /// a value equal to it.
        /// </summary>
        private DueStatus?                                                     _assetScheduleDueStatusSearchCriteria;
        private Boolean                                                        _canCheckInOut              = false;
        private Boolean                                                        _canEdit                    = false;
        /// <summary>
        /// Starts as Load so the first Load call reloads; any other value makes the next Load skip
        /// fetching and set it back to Load.
        /// </summary>
        private MyAssetListActions                                             _currentAction              = MyAssetListActions.Load;
        /// <summary>
        /// _data holds the rows shown and _originalData the full list they are derived from; both
        /// stay null until a search or an assignment creates them.
        /// </summary>
        private ObservableCollection<Asset>                                    _data                       = null;
        private DateTime?                                                      _dateOfManufactureFilter    = null;
        private String                                                         _descriptionFilter          = null;
        private DateTime?                                                      _expirationDateFilter       = null;
        private Boolean                                                        _hasItemsOnMyList           = false;
        private DateTime?                                                      _inServiceDateFilter        = null;
        private Boolean                                                        _isFiltered                 = false;
        private IdNameValueObject                                              _manufacturerFilter         = null;
        private String                                                         _modelSearchCriteria        = null;
        private ObservableCollection<IAssetProjection>                         _originalData               = null;
        private AssetStatusType?                                               _statusFilter               = null;
        /// <summary>
        /// An asset passes the tag filter when any of its tag ids is among these; a null field is
        /// read back as a fresh empty collection by TagsFilter.
        /// </summary>
        private ObservableCollection<TenantIdNameValueObject>                  _tagsFilter                 = null;

        private Boolean _canUpdateAsset = false;

        #region Constructors

        public MyAssetListViewModel(
            IAlertService alertService,
            IApplicationManager applicationManager,
            IBarcodeReaderService barcodeReaderService,
            ICurrentSessionService currentSessionService,
            ICurrentUser currentUser,
            IDomainServiceProxy domainServiceProxy,
            IExceptionHandlerService exceptionHandlerService,
            IGeolocationService gpsCoordinatesService,
            ILoadingService loadingService,
            ITranslationService translationService) : base(currentUser)
        {
            // Each dependency is required: a null argument throws TESSALinkException with the
            // parameter's name before any command is built.
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _applicationManager = applicationManager ?? throw new TESSALinkException(nameof(applicationManager));
            _barcodeReaderService = barcodeReaderService ?? throw new TESSALinkException(nameof(barcodeReaderService));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));
            _gpsCoordinatesService = gpsCoordinatesService ?? throw new TESSALinkException(nameof(gpsCoordinatesService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));

            // CanEdit demands every entry here, so with this single entry it comes down to the
            // update:asset permission plus the _canEdit flag.
            EditPermissions = new[] { "update:asset" };

            ApplyAssetTemplateCommand = new RelayCommand(OnApplyAssetTemplateCommand);
            ApplyAttachmentsCommand = new RelayCommand(OnApplyAttachmentsCommand);
            BeginContinueWorkflowCommand = new RelayCommand(OnBeginContinueWorkflowCommand);
            CheckInOutModalCommand = new RelayCommand(OnCheckInOutModal);
            ClearAssetScheduleDueStatusCommand = new RelayCommand(OnClearAssetScheduleDueStatus);
            // The category-detail and tag clear commands share OnClearTags, so both empty the same
            // TagsFilter.
            ClearCategoryDetailCommand = new RelayCommand(OnClearTags);
            ClearManufacturerCommand = new RelayCommand(OnClearManufacturer);
            ClearStatusCommand = new RelayCommand(OnClearStatus);
            ClearTagCommand = new RelayCommand(OnClearTags);
            DeleteTagCommand = new RelayCommand<TenantIdNameValueObject>(OnDeleteTag);
            EditAssetPropertiesCommand = new RelayCommand(OnEditAssetProperties);
            FillFormsCommand = new RelayCommand(OnFillForms);
            // Both wrappers are async lambdas passed as plain actions, so the command returns at
            // the first await and the popup and filtering finish afterwards.
            FilterByAssetNumberOrBarcodeCommand = new RelayCommand(async () => await OnFilterByAssetNumberOrBarcode());
            // The string argument picks the source: "True" (true.ToString()) filters OriginalData,
            // any other value filters the rows already in Data.
            FilterCommand = new RelayCommand<String>(async n => await OnFilter(n));
            // Labels are generated for the user's tenant with the ids of the rows shown.
            OpenGenerateLabelModalCommand = new RelayCommand(() => OpenGenerateLabel(CurrentUser.TenantId, GetAssetSelectedItem().Select(n => n.Id).ToArray()));
            RefreshCommand = new RelayCommand(OnRefresh);
            RemoveAllAssetsFromMyListCommand = new RelayCommand(OnRemoveAllAssetsFromMyList);
            RemoveAssetFromMyListCommand = new RelayCommand<IAsset>(OnRemoveAssetFromMyList);
            ReorderCommand = new RelayCommand(OnReorder);
            ScanBarcodeCommand = new RelayCommand(OnScanBarcode);
            ScanChipCommand = new RelayCommand(OnScanChip);
            SearchCommand = new RelayCommand(OnAssetSearch);
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised once for each asset a barcode or chip search adds, after it is in both
        /// collections.
        /// </summary>
        public event Action<IAsset>                                            AddAssetToMyList            ;
        
        /// <summary>
        /// The modal events below all receive a new collection holding every row of Data, built by
        /// GetAssetSelectedItem.
        /// </summary>
        public event Action<ObservableCollection<IAssetProjection>>            ApplyAssetTemplateModal     ;
        
        public event Action<ObservableCollection<IAssetProjection>>            ApplyAttachmentsModal       ;
        
        public event Action<ObservableCollection<IAssetProjection>>            ApplyReorderModal           ;
        
        public event Action<ObservableCollection<IAssetProjection>>            BeginContinueWorkflowModal  ;
        
        public event Action<ObservableCollection<IAssetProjection>>            CheckInOutModal             ;
        
        public event Action<ObservableCollection<IAssetProjection>>            EditAssetPropertiesModal    ;
        
        public event Action<ObservableCollection<IAssetProjection>>            FillFormModal               ;

        /// <summary>
        /// Arguments are the current tenant id and the ids of every row in Data.
        /// </summary>
        public event Action<String, String[]>                                  OpenGenerateLabel           ;

        public event Action                                                    RefreshRequested            ;
        
        public event Action<IAssetProjection>                                  RemoveAssetFromMyList       ;

        public event Action                                                    ScanBarcode;
        public event Action                                                    ScanChip;
        
        #endregion

        #region Properties
        
        public RelayCommand                                                    ApplyAssetTemplateCommand { get; protected set; }

        public RelayCommand                                                    ApplyAttachmentsCommand { get; set; }

        public DueStatus?                                                      AssetScheduleDueStatusSearchCriteria
        {
            get
            {
                return (_assetScheduleDueStatusSearchCriteria);
            }
            set
            {
                SetProperty(ref _assetScheduleDueStatusSearchCriteria, value);

                // Lets bound controls requery FilterCommand after the criterion changes; the
                // status, model and tag setters make the same call.
                FilterCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Builds a new array on each read, sorted by the text of the enum names rather than their
        /// numeric values.
        /// </summary>
        public DueStatus[]                                                     AssetScheduleDueStatusTypes { get { return ((DueStatus[])Enum.GetValues(typeof(DueStatus))).OrderBy(x => x.ToString()).ToArray(); } }

        public RelayCommand                                                    BeginContinueWorkflowCommand { get; set; }

        public Boolean                                                         CanCheckInOut
        {
            get
            {
                // Derived on every read from the check-in or check-out permission and an online
                // login; the stored field only feeds change notification and does not affect the
                // result.
                return ((HasPermission("check-in:asset") || HasPermission("check-out:asset")) && (_applicationManager.LoginType == LoginType.Online));
            }
            set
            {
                SetProperty(ref _canCheckInOut, value);

                OnPropertyChanged(nameof(CanCheckInOut));
            }
        }

        public Boolean                                                         CanEdit
        {
            get
            {
                // Both the flag and all EditPermissions must hold; the setter stores the flag
                // without raising a change notification.
                return ((_canEdit) && (EditPermissions.All(x => HasPermission(x))));
            }
            set
            {
                _canEdit = value;
            }
        }

        public Boolean                                                  CanUpdateAsset
        {
            // Same pattern as CanEdit: a stored flag combined with the update:asset permission.
            get { return _canUpdateAsset && HasPermission("update:asset"); }
            set { SetProperty(ref _canUpdateAsset, value); }
        }

        public Boolean                                                         CanUpdateLocation
        {
            get
            {
                return (HasPermission("update:asset-location"));
            }
        }

        public RelayCommand                                                    CheckInOutModalCommand      { get; set; }

        public RelayCommand                                                    ClearAssetScheduleDueStatusCommand { get; protected set; }

        public RelayCommand                                                    ClearCategoryDetailCommand  { get; set; }

        public RelayCommand                                                    ClearManufacturerCommand    { get; protected set; }

        public RelayCommand                                                    ClearStatusCommand          { get; protected set; }

        public RelayCommand                                                    ClearTagCommand             { get; set; }

        /// <summary>
        /// The explicit interface member hands out the base class's RefreshCommand, not a command
        /// built here.
        /// </summary>
        RelayCommand                                                           IMyAssetListViewModel.RefreshCommand => base.RefreshCommand;

        public MyAssetListActions                                              CurrentAction
        {
            get
            {
                return (_currentAction);
            }
            set
            {
                SetProperty(ref _currentAction, value);
            }
        }

        public AssetStatusType?                                                CurrentStatus
        {
            get
            {
                return (_statusFilter);
            }
            set
            {
                SetProperty(ref _statusFilter, value);

                FilterCommand.RaiseCanExecuteChanged();
            }
        }
        
        /// <summary>
        /// Replaced wholesale by filters, resets and removals; only the two search methods add to
        /// it in place.
        /// </summary>
        public ObservableCollection<Asset>                                     Data
        {
            get
            {
                return (_data);
            }
            set
            {
                SetProperty(ref _data, value);
            }
        }

        public DateTime?                                                       DateOfManufactureFilter
        {
            get
            {
                return (_dateOfManufactureFilter);
            }
            set
            {
                SetProperty(ref _dateOfManufactureFilter, value);
            }
        }
        
        public RelayCommand<TenantIdNameValueObject>                           DeleteTagCommand            { get; set; }
        
        public String                                                          DescriptionFilter
        {
            get
            {
                return (_descriptionFilter);
            }
            set
            {
                SetProperty(ref _descriptionFilter, value);
            }
        }

        public RelayCommand                                                    EditAssetPropertiesCommand  { get; protected set; }

        public String[]                                                        EditPermissions             { get; set; }

        public DateTime?                                                       ExpirationDateFilter
        {
            get
            {
                return (_expirationDateFilter);
            }
            set
            {
                SetProperty(ref _expirationDateFilter, value);
            }
        }

        public RelayCommand                                                    FillFormsCommand            { get; protected set; }
        
        public RelayCommand                                                    FilterByAssetNumberOrBarcodeCommand { get; protected set; }

        public RelayCommand<String>                                            FilterCommand               { get; protected set; }

        /// <summary>
        /// Not derived from Data automatically; Load and the removal methods set it from Data.Count
        /// after rebuilding, while the searches leave it alone.
        /// </summary>
        public Boolean                                                         HasItemsOnMyList
        {
            get
            {
                return (_hasItemsOnMyList);
            }
            set
            {
                SetProperty(ref _hasItemsOnMyList, value);
            }
        }
        
        public DateTime?                                                       InServiceDateFilter
        {
            get
            {
                return (_inServiceDateFilter);
            }
            set
            {
                SetProperty(ref _inServiceDateFilter, value);
            }
        }

        /// <summary>
        /// Set true by every OnFilter run and false only by InternalClear.
        /// </summary>
        public Boolean                                                         IsFiltered
        {
            get
            {
                return (_isFiltered);
            }
            set
            {
                SetProperty(ref _isFiltered, value);
            }
        }

        public IdNameValueObject                                               ManufacturerFilter
        {
            get
            {
                return (_manufacturerFilter);
            }
            set
            {
                SetProperty(ref _manufacturerFilter, value);
            }
        }

        /// <summary>
        /// Manufacturers and Tags come from the shared lists on MainContentsViewModel, read on each
        /// access.
        /// </summary>
        public ObservableCollection<IdNameValueObject>                         Manufacturers { get { return (MainContentsViewModel.Manufacturers); } }

        public String                                                          ModelSearchCriteria
        {
            get
            {
                return (_modelSearchCriteria);
            }
            set
            {
                SetProperty(ref _modelSearchCriteria, value);

                FilterCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand                                                    OpenGenerateLabelModalCommand { get; set; }

        public ObservableCollection<TenantIdNameValueObject>                   Tags { get { return (MainContentsViewModel.Tags); } }

        public ObservableCollection<TenantIdNameValueObject>                   TagsFilter
        {
            get
            {
                // Never returns null: a null field, as InternalClear sets it, is replaced with an
                // empty collection on first read, without a change notification.
                return (_tagsFilter ?? (_tagsFilter = new ObservableCollection<TenantIdNameValueObject>()));
            }
            set
            {
                SetProperty(ref _tagsFilter, value);

                FilterCommand.RaiseCanExecuteChanged();
            }
        }
        
        /// <summary>
        /// The full My List; GetAll, removals and resets rebuild Data from it, and the reload
        /// methods fetch by its ids.
        /// </summary>
        public ObservableCollection<IAssetProjection>                          OriginalData
        {
            get
            {
                return (_originalData);
            }
            set
            {
                SetProperty(ref _originalData, value);
            }
        }

        public RelayCommand                                                    RemoveAllAssetsFromMyListCommand { get; protected set; }

        public RelayCommand<IAsset>                                            RemoveAssetFromMyListCommand { get; protected set; }

        public RelayCommand                                                    ReorderCommand              { get; set; }

        public RelayCommand                                                    ScanBarcodeCommand          { get; protected set; }

        public RelayCommand                                                    ScanChipCommand             { get; protected set; }

        public RelayCommand                                                    SearchCommand               { get; protected set; }

        /// <summary>
        /// Computed from tenant preferences on each read.
        /// </summary>
        public Boolean                                                         ShowGenerateLabel           { get { return (MainContentsViewModel.TenantPreferences.HasCustomFeature(CustomFeatureType.AldatoLabel)); } }

        /// <summary>
        /// Unlike AssetScheduleDueStatusTypes, left in declaration order.
        /// </summary>
        public AssetStatusType[]                                               StatusTypes                 { get { return ((AssetStatusType[])Enum.GetValues(typeof(AssetStatusType))); } }

        #endregion

        #region Functions
        
        /// <summary>
        /// Reloads the list only when CurrentAction is Load and there is a list to
        /// reload. Otherwise it just switches CurrentAction back to Load and fetches nothing.
        /// </summary>
        public async void Load()
        {
            // A null OriginalData means there are no ids to fetch, so the else branch runs and the
            // action simply stays Load.
            if ((_currentAction == MyAssetListActions.Load) && (OriginalData != null))
            {
                try
                {
                    await _loadingService.ShowLoadingPopup();

                    // Refetches every listed asset by id from the service chosen by the session's
                    // connected-services setting; the three booleans are passed to GetByIds as
                    // given.
                    var assets = await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).GetByIds(CurrentUser.TenantId, OriginalData.Select(x => x.Id).ToArray(), true, false, false);

                    OriginalData = new ObservableCollection<IAssetProjection>(assets);

                    // Clearing after the fetch drops every filter and copies the fresh
                    // OriginalData into Data, so Data.Count below equals the number of fetched
                    // assets.
                    await InternalClear();

                    HasItemsOnMyList = Data.Count > 0;

                    await _loadingService.HideLoadingPopup();
                }
                catch (Exception ex)
                {
                    // The popup is hidden on the error path too, before the handler runs, so a
                    // failed fetch does not leave it showing.
                    await _loadingService.HideLoadingPopup();

                    await _exceptionHandlerService.HandleError(ex);
                }
            }
            else
            {
                CurrentAction = MyAssetListActions.Load;
            }
        }
        
        /// <summary>
        /// Same by-id reload as Load, but with no popup and no check on CurrentAction. OnRefresh
        /// then calls Load, which fetches the same ids a second time when the action is Load.
        /// </summary>
        public async void Refresh()
        {
            try
            {
                var assets = await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).GetByIds(CurrentUser.TenantId, OriginalData.Select(x => x.Id).ToArray(), true, false, false);

                OriginalData = new ObservableCollection<IAssetProjection>(assets);

                // OnRefresh calls Load, which checks CurrentAction and then clears all filters.
                OnRefresh();
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        public void RequestRefresh()
        {
            // Nothing listens until My List's page has appeared once.
            RefreshRequested?.Invoke();
        }

        public async void SearchByBarcode(String barcode)
        {
            try
            {
                // The popup covers the query and is hidden on both the success and the error path.
                await _loadingService.ShowLoadingPopup();

                // Both collections are created on demand so a scan can start the list from empty.
                if (Data == null)
                {
                    Data = new ObservableCollection<Asset>();
                }

                if (OriginalData == null)
                {
                    OriginalData = new ObservableCollection<IAssetProjection>();
                }

                var searchCriteria = new SearchCriteria<AssetProjection>();

                // Exact match on barcode; Project returns projections that are cast to Asset
                // below, so each result must be an Asset instance or the cast throws.
                searchCriteria.AddItem("barcode", SearchCriteriaOperation.Equal, barcode);

                var assets = await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).Project(CurrentUser.TenantId, searchCriteria, resolveDependecies: true);

                if (assets.Length > 0)
                {
                    foreach (var asset in assets.Cast<Asset>())
                    {
                        // Duplicates are judged against Data, the rows currently shown: scanning
                        // the same barcode twice adds the asset once and raises AddAssetToMyList
                        // once.
                        if (!Data.Any(x => x.Id == asset.Id))
                        {
                            OriginalData.Add(asset);
                            Data.Add(asset);

                            AddAssetToMyList(asset);
                        }
                    }

                    // Neither background task is awaited: the popup hides while images load and
                    // while the current GPS position is written to every found asset, including
                    // ones already in the list.
                    Task.Run(() => LoadAssetImages());

                    Task.Run(() => UpdateAssetCoordinates(assets));
                }

                await _loadingService.HideLoadingPopup();
            }
            catch (Exception ex)
            {
                await _loadingService.HideLoadingPopup();

                await _exceptionHandlerService.HandleError(ex);
            }
        }

        public async void SearchByTag(params String[] tag)
        {
            try
            {
                var searchCriteria = new SearchCriteria<Asset>();

                // Two conditions on chipId: its value is one of the given tags, and it is not
                // null.
                searchCriteria.AddItem("chipId", SearchCriteriaOperation.In, tag);
                searchCriteria.AddItem("chipId", SearchCriteriaOperation.IsNotNull, null);

                // Uses Search rather than Project, shows no loading popup, and creates the
                // collections only when something was found.
                var assets = await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).Search(CurrentUser.TenantId, searchCriteria, resolveDependecies: true);

                if (assets.Length > 0)
                {
                    if (Data == null)
                    {
                        Data = new ObservableCollection<Asset>();
                    }

                    if (OriginalData == null)
                    {
                        OriginalData = new ObservableCollection<IAssetProjection>();
                    }
                    foreach (var asset in assets.Cast<Asset>())
                    {
                        if (!Data.Any(x => x.Id == asset.Id))
                        {
                            OriginalData.Add(asset);
                            Data.Add(asset);

                            AddAssetToMyList(asset);
                        }
                    }

                    // As with barcodes, images and GPS coordinates are updated in the background
                    // for every result, not only for newly added ones.
                    Task.Run(() => LoadAssetImages());

                    Task.Run(() => 
                    {
                        var originalData = assets;

                        return (UpdateAssetCoordinates(originalData));
                    });
                }
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        #endregion

        #region Functions [OnXXXX]

        protected async void OnAssetSearch()
        {
            // Narrows Data by number or serial first, or restores the full list when the criterion
            // is empty. "False" then makes OnFilter apply the other criteria to that narrowed
            // Data. Example: criterion "12" leaves assets 120 and A12, and a set status filter
            // then keeps those of the two with that status.
            await OnFilterByAssetNumberOrBarcode();

            await OnFilter(false.ToString());
        }

        protected override async void OnClear()
        {
            await _loadingService.ShowLoadingPopup();

            // Wraps the filter reset in the popup; unlike Load, no data is fetched.
            await InternalClear();

            await _loadingService.HideLoadingPopup();
        }

        protected override void OnDelete(Asset asset)
        {
        }

        protected async Task OnFilter(String useOriginalData)
        {
            await _loadingService.ShowLoadingPopup();

            // Anything but the exact text "True", including null or lowercase "true", filters Data
            // instead of OriginalData.
            var userOriginalDataResult  = (useOriginalData == true.ToString());
            var filteredData            = ((userOriginalDataResult == false) ? Data.Select(x => x as IAssetProjection) : OriginalData.Select(x => x as IAssetProjection));

            // Each set criterion adds another Where, so criteria combine with AND and unset ones
            // are skipped; the lambdas read the fields only when Data is built below.
            if (_statusFilter.HasValue)
            {
                filteredData = filteredData.Where((IAssetProjection x) => { return (x.CurrentStatus == _statusFilter); });
            }

            if (String.IsNullOrEmpty(_descriptionFilter) == false)
            {
                // The description match is a case-sensitive substring test, unlike the lowercased
                // number search.
                filteredData = filteredData.Where((IAssetProjection x) => { return (x.Description.Contains(_descriptionFilter)); });
            }

            if (_inServiceDateFilter.HasValue)
            {
                // The date filters require exact equality, time of day included; there is no range
                // matching.
                filteredData = filteredData.Where((IAssetProjection x) => { return((x.InServiceDate == _inServiceDateFilter)); });
            }

            if (_expirationDateFilter.HasValue)
            {
                filteredData = filteredData.Where((IAssetProjection x) => { return ((x.ExpiryDate == _expirationDateFilter)); });
            }

            if (_dateOfManufactureFilter.HasValue)
            {
                filteredData = filteredData.Where((IAssetProjection x) => { return ((x.DateOfManufacture == _dateOfManufactureFilter)); });
            }

            if ((_tagsFilter != null) && (_tagsFilter.Any() == true))
            {
                // Kept when any of the asset's tag ids is in the filter: with filter {A, B}, an
                // asset tagged {B, C} passes, while one tagged {C} or with null Tags does not.
                filteredData = filteredData.Where((IAssetProjection x) => { return (x.Tags != null) && (x.Tags.Select(y => y.Id).Any((String z) => _tagsFilter.Select(n => n.Id).Contains(z))); });
            }

            if (_manufacturerFilter != null)
            {
                filteredData = filteredData.Where((IAssetProjection x) => { return (x.ManufacturerId == _manufacturerFilter.Id); });
            }

            if (AssetScheduleDueStatusSearchCriteria.HasValue == true)
            {
                // While this criterion is set, assets with no NextDueStatus never pass.
                filteredData = filteredData.Where((IAssetProjection x) => { return (x.NextDueStatus.HasValue == true) && (x.NextDueStatus.Value == AssetScheduleDueStatusSearchCriteria.Value); });
            }

            IsFiltered  = true;
            // The query runs here and each match must be an Asset for the cast; IsFiltered is set
            // even when no criterion was set, and Data is then just a copy of the chosen source.
            Data        = new ObservableCollection<Asset>(filteredData.Cast<Asset>());

            Task.Run(() => LoadAssetImages());

            CanSearch = false;

            await _loadingService.HideLoadingPopup();
        }

        protected async Task OnFilterByAssetNumberOrBarcode()
        {
            await _loadingService.ShowLoadingPopup();

            // A null or empty criterion skips matching and restores every listed asset.
            if (String.IsNullOrEmpty(_modelSearchCriteria) == false)
            {
                // Case-insensitive substring on Number, or on SerialNumber when present, searched
                // in OriginalData so earlier filters on Data are ignored; for example "ab1"
                // matches number "XAB12".
                var filteredData = OriginalData.Where((IAssetProjection x) => { return (x.Number.ToLower().Contains(_modelSearchCriteria.ToLower()) || ((String.IsNullOrEmpty(x.SerialNumber) == false) && (x.SerialNumber.ToLower().Contains(_modelSearchCriteria.ToLower())))); });

                Data = new ObservableCollection<Asset>(filteredData.Cast<Asset>());

                Task.Run(() => LoadAssetImages());

                await _loadingService.HideLoadingPopup();

                return;
            }

            await GetAll();

            await _loadingService.HideLoadingPopup();
        }

        protected override void OnRefresh()
        {
            Load();
        }

        protected override void OnSearch()
        {
        }

        /// <summary>
        /// Copies OriginalData into a new Data collection, dropping any filtered view, and starts
        /// image loading without awaiting it, so the method completes at once.
        /// </summary>
        private async Task GetAll()
        {
            Data = new ObservableCollection<Asset>(OriginalData.Cast<Asset>());

            Task.Run(() => LoadAssetImages());
        }

        /// <summary>
        /// Returns a new collection holding every row of Data in order; handlers can keep it while
        /// Data is replaced, though the Asset objects inside are shared.
        /// </summary>
        private ObservableCollection<IAssetProjection> GetAssetSelectedItem()
        {
            var assetSelectedItem = new ObservableCollection<IAssetProjection>();

            foreach (var asset in Data)
            {
                assetSelectedItem.Add(asset);
            }

            return (assetSelectedItem);
        }

        private String GetFolderName()
        {
            // Keeps the text after the last ':' of the tenant id, or the whole id when there is
            // none, and left-pads it with zeros to three characters: "t:7" gives "007", "t:1234"
            // stays "1234".
            var folderName = CurrentUser.TenantId.Substring(CurrentUser.TenantId.LastIndexOf(':') + 1);

            if (folderName.Length < 3)
            {
                folderName = folderName.PadLeft(3, '0');
            }

            return (folderName);
        }

        private async Task InternalClear()
        {
            // Reset the Search Criteria only
            DescriptionFilter               = String.Empty;
            InServiceDateFilter             = null;
            ExpirationDateFilter            = null;
            DateOfManufactureFilter         = null;
            // Each setter raises its own change notification; a null TagsFilter is read back as an
            // empty collection.
            TagsFilter                      = null;
            ManufacturerFilter              = null;
            CurrentStatus                   = null;
            ModelSearchCriteria             = null;
            AssetScheduleDueStatusSearchCriteria = null;

            IsFiltered                      = false;

            // Only Data is rebuilt after the reset; OriginalData is left as it is.
            await GetAll();
        }

        private void InternalRemoveAssetFromMyList(IAsset asset)
        {
            // Only concrete Asset instances are handled; any other IAsset implementation is
            // ignored.
            if (asset is Asset)
            {
                var concreteAsset = asset as Asset;
                
                // Removal uses the collection's equality for Asset; the event is raised whether or
                // not the asset was found in OriginalData.
                if (OriginalData.Contains(concreteAsset))
                {
                    OriginalData.Remove(concreteAsset);
                }

                RemoveAssetFromMyList(concreteAsset);
            }
        }
        
        private async Task LoadAssetImages()
        {
            // Reads Data once when called, so a Data assigned later is not covered by this run.
            var task = LoadAssetImages(Data);

            await task;
        }
        
        private async Task LoadAssetImages(IEnumerable<Asset> assets)
        {
            // Images are fetched one after another under each asset's own tenant; assets without
            // an image name are skipped, and a null file result leaves ImageBytes unchanged.
            foreach (var asset in assets)
            {
                if ((asset.Image != null) && (String.IsNullOrEmpty(asset.Image.InternalName) == false))
                {
                    var image = await _domainServiceProxy.GetServiceProxy<IFileDomainService>(_currentSessionService.GetUseConnectedServices()).GetFileByName(asset.TenantId, asset.Image.InternalName);

                    if (image != null)
                    {
                        asset.ImageBytes = image.Contents;
                    }
                }
            }
        }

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

        private void OnCheckInOutModal()
        {
            CheckInOutModal(GetAssetSelectedItem());
        }

        private void OnClearAssetScheduleDueStatus()
        {
            AssetScheduleDueStatusSearchCriteria = null;
        }

        private void OnClearManufacturer()
        {
            ManufacturerFilter = null;
        }
        
        private void OnClearStatus()
        {
            CurrentStatus = null;
        }

        private void OnClearTags()
        {
            // Assigns a new collection rather than clearing the old one, so the setter notifies
            // bindings and requeries FilterCommand; other filters are untouched.
            TagsFilter = new ObservableCollection<TenantIdNameValueObject>();
        }

        private void OnDeleteTag(TenantIdNameValueObject tag)
        {
            // A tag not in the filter, or an empty filter, leaves everything unchanged.
            if ((TagsFilter != null) && (TagsFilter.Any() == true) && (TagsFilter.Contains(tag) == true))
            {
                var tags = TagsFilter.ToList();

                tags.Remove(tag);

                // A new collection goes through the setter so change notification and the
                // FilterCommand requery fire.
                TagsFilter = new ObservableCollection<TenantIdNameValueObject>(tags);
            }
        }

        private void OnEditAssetProperties()
        {
            EditAssetPropertiesModal(GetAssetSelectedItem());
        }
        
        private void OnFillForms()
        {
            FillFormModal(GetAssetSelectedItem());
        }
        
        private async void OnRemoveAllAssetsFromMyList()
        {
            // Cleared first so an empty or missing Data still ends with the flag false.
            HasItemsOnMyList = false;

            if ((Data == null) || (Data.Count == 0))
            {
                return;
            }

            await _loadingService.ShowLoadingPopup();

            // Each row shown is removed from OriginalData and raises RemoveAssetFromMyList; Data
            // itself is not changed during the loop.
            foreach (var asset in Data)
            {
                InternalRemoveAssetFromMyList(asset);
            }

            // Rebuilt from what remains, so assets hidden by a filter stay: with 5 listed and 2
            // shown, 3 remain and all 3 are shown, while IsFiltered and the filter fields keep
            // their values.
            Data = new ObservableCollection<Asset>(OriginalData.Cast<Asset>());

            Task.Run(() => LoadAssetImages());

            HasItemsOnMyList = Data.Count > 0;

            await _loadingService.HideLoadingPopup();
        }

        private async void OnRemoveAssetFromMyList(IAsset asset)
        {
            if (asset is Asset)
            {
                InternalRemoveAssetFromMyList(asset);

                // Rebuilding from OriginalData replaces any filtered view with the whole remaining
                // list; images are not reloaded here.
                Data = new ObservableCollection<Asset>(OriginalData.Cast<Asset>());

                HasItemsOnMyList = Data.Count > 0;
            }
        }

        private void OnReorder()
        {
            ApplyReorderModal(GetAssetSelectedItem());
        }

        private async void OnScanBarcode()
        {
            // A null or empty scan result does nothing; otherwise the search starts without being
            // awaited.
            var result = await _barcodeReaderService.Read();

            if (String.IsNullOrEmpty(result) == false)
            {
                SearchByBarcode(result);
            }
        }

        private void OnScanChip()
        {
            ScanChip();
        }

        private async Task ResolveAttributesReferences(Asset[] assets)
        {
            // For each attribute with no definition, it takes one from
            // MainContentsViewModel.Attributes by id, else fetches it by id from the attribute
            // domain service; the result, possibly null, is stored on the attribute, and null
            // assets or attribute lists are skipped.
            foreach (var asset in assets)
            {
                if ((asset != null) && (asset.Attributes != null))
                {
                    foreach (var attribute in asset.Attributes)
                    {
                        if (attribute.Attribute == null)
                        {
                            var attributeDefinition = MainContentsViewModel.Attributes.FirstOrDefault(n => n.Id == attribute.Id);

                            if (attributeDefinition == null)
                            {
                                attributeDefinition = (PribeVio.TESSALink.Model.Attributes.Attribute)await _domainServiceProxy.GetServiceProxy<IAttributeDomainService>(_currentSessionService.GetUseConnectedServices()).GetById(attribute.Id);
                            }

                            attribute.Attribute = attributeDefinition;
                        }
                    }
                }
            }
        }
       
        private async Task UpdateAssetCoordinates(IAssetProjection[] assets)
        {
            GpsCoordinate gpsCoordinates= null;
            
            // A failure while getting the position is caught and leaves gpsCoordinates null, so no
            // asset below is updated.
            try
            {
                gpsCoordinates = await _gpsCoordinatesService.GetCurrent(_currentSessionService.GetGeolocationAccuracy());
            }
            catch (Exception ex)
            {

            }

            if ((gpsCoordinates != null) && (assets.Any() == true))
            {
                foreach (var asset in assets.Cast<Asset>())
                {
                    // Every asset gets the same position and is saved with its own Update call,
                    // one at a time; each must be an Asset for the cast.
                    asset.SetCoordinates(gpsCoordinates.Latitude, gpsCoordinates.Longitude);

                    await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).Update(asset.TenantId, asset.Id, asset, false, true, true);
                }
            }
        }

        #endregion
    }
}
