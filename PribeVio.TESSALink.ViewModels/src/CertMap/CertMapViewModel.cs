using PribeVio.Ignite;
using PribeVio.Ignite.Services;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.CertCheck;
using PribeVio.TESSALink.Model.CertMap;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;


namespace PribeVio.TESSALink.ViewModels.CertMap
{

    /// <summary>
    /// Defines the view model for certification maps.
    /// </summary>
    public class CertMapViewModel : ViewModel, ICertMapViewModel
    {

        #region [  EVENTS  ]

        /// <summary>
        /// Occurs when [refresh map camera].
        /// </summary>
        public event Action RefreshMapCamera = () => { };

        #endregion [  EVENTS  ]

        #region [  FIELDS  ]

        private readonly IAlertService _alertService;
        private readonly IApplicationManager _applicationManager;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IGeolocationService _gpsCoordinateService;
        private readonly ILoadingService _loadingService;
        private readonly INavigationService _navigationService;
        private readonly IOwnerAndLocationSelectionViewModel _ownerAndLocationSelectionViewModel;
        private readonly IServiceProvider _serviceProvider;
        private readonly ISharingService _sharingService;

        private bool _activeAssetStatusFilterCriteria;
        private bool _certifiedAssetStatusFilterCriteria;
        private bool _currentAssetStatusFilterCriteria;
        private GpsCoordinate _currentLocation;
        private bool _deactivatedAssetStatusFilterCriteria;
        private bool _dueAssetStatusFilterCriteria;
        private bool _noScheduleAssetStatusFilterCriteria;
        private bool _notCertifiedAssetStatusFilterCriteria;
        private bool _outOfServiceAssetStatusFilterCriteria;
        private bool _overdueAssetStatusFilterCriteria;
        private bool _scrappedAssetStatusFilterCriteria;
        private string _searchQuery;
        private bool _unknownAssetStatusFilterCriteria;
        private bool _UTIAssetStatusFilterCriteria;


        private ObservableCollection<CertMapItem> _assetLocationMetadata = new ObservableCollection<CertMapItem>();
        private bool _canSelectAssetStatus = true;
        private bool _canSelectCertCheckStatus = true;
        private ObservableCollection<CertMapItem> _originalAssetLocationMetadata = new ObservableCollection<CertMapItem>();
        private IdNameValueObject[] _selectedLocations = new IdNameValueObject[0];
        private IdNameValueObject[] _selectedOwners = new IdNameValueObject[0];
        private ObservableCollection<OwnerAndLocationNode> _selectedOwnersAndLocations = new ObservableCollection<OwnerAndLocationNode>();
        private bool _showAssets = true;
        private bool _showLocations = true;
        private bool _showOwners = true;

        #endregion [  FIELDS  ]

        #region [  CONSTRUCTORS  ]

        public CertMapViewModel(ICurrentUser currentUser, IAlertService alertService, IApplicationManager applicationManager,
            ICurrentSessionService currentSessionService, IDomainServiceProxy domainServiceProxy, IGeolocationService gpsCoordinateService,
            ILoadingService loadingService, INavigationService navigationService,
            IOwnerAndLocationSelectionViewModel ownerAndLocationSelectionViewModel, IServiceProvider serviceProvider, ISharingService sharingService) 
            : base(currentUser)
        {
            // A missing dependency throws at construction. The owner and location selection view
            // model is not checked here. Load and the selection command dereference it later.
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _applicationManager = applicationManager ?? throw new TESSALinkException(nameof(applicationManager));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _gpsCoordinateService = gpsCoordinateService ?? throw new TESSALinkException(nameof(gpsCoordinateService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _ownerAndLocationSelectionViewModel = ownerAndLocationSelectionViewModel;
            _serviceProvider = serviceProvider ?? throw new TESSALinkException(nameof(serviceProvider));
            _sharingService = sharingService ?? throw new TESSALinkException(nameof(sharingService));

            OwnerOrLocationRemovedCommand = new RelayCommand<OwnerAndLocationNode>(OnOwnerOrLocationRemoved);
            SearchCommand = new RelayCommand<string>(OnSearch);
            SelectOwnerAndLocationCommand = new RelayCommandAsync(OnSelectOwnerAndLocation);
            ShareCommand = new RelayCommand(OnShare);
        }

        #endregion [  CONSTRUCTORS  ]

        #region [  INTERFACE PROPERTIES  ]

        /// <summary>
        /// Gets or sets a value indicating whether the [active asset status filter criteria].
        /// </summary>
        /// <value>
        /// <c>true</c> if [active asset status filter criteria]; otherwise, <c>false</c>.
        /// </value>
        public bool ActiveAssetStatusFilterCriteria
        {
            get => _activeAssetStatusFilterCriteria;
            set
            {
                // The filter runs only when the value actually changes. Assigning the same value
                // again does not start a new search.
                if (_activeAssetStatusFilterCriteria != value)
                {
                    SetProperty(ref _activeAssetStatusFilterCriteria, value);
                    ApplyFilter();
                }

            }
        }

        /// <summary>
        /// Gets or sets the asset location metadata.
        /// </summary>
        /// <value>
        /// The asset location metadata.
        /// </value>
        public ObservableCollection<CertMapItem> AssetLocationMetadata
        {
            get => _assetLocationMetadata;
            set => SetProperty(ref _assetLocationMetadata, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can select asset status.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can select asset status; otherwise, <c>false</c>.
        /// </value>
        public bool CanSelectAssetStatus
        {
            get => _canSelectAssetStatus;
            set => SetProperty(ref _canSelectAssetStatus, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can select cert check status.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can select cert check status; otherwise, <c>false</c>.
        /// </value>
        public bool CanSelectCertCheckStatus
        {
            get => _canSelectCertCheckStatus;
            set => SetProperty(ref _canSelectCertCheckStatus, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the [certified asset status filter criteria].
        /// </summary>
        /// <value>
        /// <c>true</c> if [certified asset status filter criteria]; otherwise, <c>false</c>.
        /// </value>
        public bool CertifiedAssetStatusFilterCriteria
        {
            get => _certifiedAssetStatusFilterCriteria;
            set
            {
                if (_certifiedAssetStatusFilterCriteria != value)
                {
                    SetProperty(ref _certifiedAssetStatusFilterCriteria, value);
                    ApplyFilter();
                }

            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the [current asset status filter criteria].
        /// </summary>
        /// <value>
        /// <c>true</c> if [current asset status filter criteria]; otherwise, <c>false</c>.
        /// </value>
        public bool CurrentAssetStatusFilterCriteria
        {
            get => _currentAssetStatusFilterCriteria;
            set
            {
                if (_currentAssetStatusFilterCriteria != value)
                {
                    SetProperty(ref _currentAssetStatusFilterCriteria, value);
                    ApplyFilter();
                }

            }
        }

        /// <summary>
        /// Gets or sets the current location.
        /// </summary>
        /// <value>
        /// The current location.
        /// </value>
        public GpsCoordinate CurrentLocation
        {
            get => _currentLocation;
            set => SetProperty(ref _currentLocation, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the [deactivated asset status filter criteria].
        /// </summary>
        /// <value>
        /// <c>true</c> if [deactivated asset status filter criteria]; otherwise, <c>false</c>.
        /// </value>
        public bool DeactivatedAssetStatusFilterCriteria
        {
            get => _deactivatedAssetStatusFilterCriteria;
            set
            {
                if (_deactivatedAssetStatusFilterCriteria != value)
                {
                    SetProperty(ref _deactivatedAssetStatusFilterCriteria, value);
                    ApplyFilter();
                }

            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the [due asset status filter criteria].
        /// </summary>
        /// <value>
        /// <c>true</c> if [due asset status filter criteria]; otherwise, <c>false</c>.
        /// </value>
        public bool DueAssetStatusFilterCriteria
        {
            get => _dueAssetStatusFilterCriteria;
            set
            {
                if (_dueAssetStatusFilterCriteria != value)
                {
                    SetProperty(ref _dueAssetStatusFilterCriteria, value);
                    ApplyFilter();
                }

            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the [no schedule asset status filter criteria].
        /// </summary>
        /// <value>
        /// <c>true</c> if [no schedule asset status filter criteria]; otherwise, <c>false</c>.
        /// </value>
        public bool NoScheduleAssetStatusFilterCriteria
        {
            get => _noScheduleAssetStatusFilterCriteria;
            set
            {
                if (_noScheduleAssetStatusFilterCriteria != value)
                {
                    SetProperty(ref _noScheduleAssetStatusFilterCriteria, value);
                    ApplyFilter();
                }

            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the [not certified asset status filter criteria].
        /// </summary>
        /// <value>
        /// <c>true</c> if [not certified asset status filter criteria]; otherwise, <c>false</c>.
        /// </value>
        public bool NotCertifiedAssetStatusFilterCriteria
        {
            get => _notCertifiedAssetStatusFilterCriteria;
            set
            {
                if (_notCertifiedAssetStatusFilterCriteria != value)
                {
                    SetProperty(ref _notCertifiedAssetStatusFilterCriteria, value);
                    ApplyFilter();
                }

            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the [out of service asset status filter criteria].
        /// </summary>
        /// <value>
        /// <c>true</c> if [out of service asset status filter criteria]; otherwise, <c>false</c>.
        /// </value>
        public bool OutOfServiceAssetStatusFilterCriteria
        {
            get => _outOfServiceAssetStatusFilterCriteria;
            set
            {
                if (_outOfServiceAssetStatusFilterCriteria != value)
                {
                    SetProperty(ref _outOfServiceAssetStatusFilterCriteria, value);
                    ApplyFilter();
                }

            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the [overdue asset status filter criteria].
        /// </summary>
        /// <value>
        /// <c>true</c> if [overdue asset status filter criteria]; otherwise, <c>false</c>.
        /// </value>
        public bool OverdueAssetStatusFilterCriteria
        {
            get => _overdueAssetStatusFilterCriteria;
            set
            {
                if (_overdueAssetStatusFilterCriteria != value)
                {
                    SetProperty(ref _overdueAssetStatusFilterCriteria, value);
                    ApplyFilter();
                }

            }
        }

        /// <summary>
        /// Gets or sets the owner or location removed command.
        /// </summary>
        /// <value>
        /// The owner or location removed command.
        /// </value>
        public RelayCommand<OwnerAndLocationNode> OwnerOrLocationRemovedCommand { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the [scrapped asset status filter criteria].
        /// </summary>
        /// <value>
        /// <c>true</c> if [scrapped asset status filter criteria]; otherwise, <c>false</c>.
        /// </value>
        public bool ScrappedAssetStatusFilterCriteria
        {
            get => _scrappedAssetStatusFilterCriteria;
            set
            {
                if (_scrappedAssetStatusFilterCriteria != value)
                {
                    SetProperty(ref _scrappedAssetStatusFilterCriteria, value);
                    ApplyFilter();
                }

            }
        }

        /// <summary>
        /// Gets or sets the search command.
        /// </summary>
        /// <value>
        /// The search command.
        /// </value>
        public RelayCommand<string> SearchCommand { get; set; }

        /// <summary>
        /// Gets or sets the search query.
        /// </summary>
        /// <value>
        /// The search query.
        /// </value>
        public string SearchQuery
        {
            get => _searchQuery;
            set => SetProperty(ref _searchQuery, value);
        }

        /// <summary>
        /// Gets or sets the selected locations.
        /// </summary>
        /// <value>
        /// The selected locations.
        /// </value>
        public IdNameValueObject[] SelectedLocations
        {
            get => _selectedLocations;
            set => SetProperty(ref _selectedLocations, value);
        }

        /// <summary>
        /// Gets or sets the selected owners.
        /// </summary>
        /// <value>
        /// The selected owners.
        /// </value>
        public IdNameValueObject[] SelectedOwners
        {
            get => _selectedOwners;
            set => SetProperty(ref _selectedOwners, value);
        }

        /// <summary>
        /// Gets or sets the selected owners and locations.
        /// </summary>
        /// <value>
        /// The selected owners and locations.
        /// </value>
        public ObservableCollection<OwnerAndLocationNode> SelectedOwnersAndLocations
        {
            get => _selectedOwnersAndLocations;
            set => SetProperty(ref _selectedOwnersAndLocations, value);
        }

        /// <summary>
        /// Gets or sets the select owner and location command.
        /// </summary>
        /// <value>
        /// The select owner and location command.
        /// </value>
        public RelayCommandAsync SelectOwnerAndLocationCommand { get; set; }

        /// <summary>
        /// Gets or sets the share command.
        /// </summary>
        /// <value>
        /// The share command.
        /// </value>
        public RelayCommand ShareCommand { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show assets].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show assets]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowAssets
        {
            get => _showAssets;
            set
            {
                // Unlike the status setters, these layer setters filter on every assignment, even
                // an unchanged one. This costs no server call, because it only re-filters the
                // stored result.
                SetProperty(ref _showAssets, value);
                ApplyLayerFilter();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show locations].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show locations]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowLocations
        {
            get => _showLocations;
            set
            {
                SetProperty(ref _showLocations, value);
                ApplyLayerFilter();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show owners].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show owners]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowOwners
        {
            get => _showOwners;
            set
            {
                SetProperty(ref _showOwners, value);
                ApplyLayerFilter();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the [unknown asset status filter criteria].
        /// </summary>
        /// <value>
        /// <c>true</c> if [unknown asset status filter criteria]; otherwise, <c>false</c>.
        /// </value>
        public bool UnknownAssetStatusFilterCriteria
        {
            get => _unknownAssetStatusFilterCriteria;
            set
            {
                if (_unknownAssetStatusFilterCriteria != value)
                {
                    SetProperty(ref _unknownAssetStatusFilterCriteria, value);
                    ApplyFilter();
                }

            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [uti asset status filter criteria].
        /// </summary>
        /// <value>
        /// <c>true</c> if [uti asset status filter criteria]; otherwise, <c>false</c>.
        /// </value>
        public bool UTIAssetStatusFilterCriteria
        {
            get => _UTIAssetStatusFilterCriteria;
            set
            {
                if (_UTIAssetStatusFilterCriteria != value)
                {
                    SetProperty(ref _UTIAssetStatusFilterCriteria, value);
                    ApplyFilter();
                }

            }
        }

        #endregion [  INTERFACE PROPERTIES  ]

        #region [  INTERFACE METHODS  ]

        /// <summary>
        /// Applies the filter.
        /// </summary>
        /// <returns></returns>
        public async Task ApplyFilter()
        {

            // The popup is hidden only at the end of this method. It stays visible for the whole
            // search, including when this is called from Load, which shows its own popup as well.
            await _loadingService.ShowLoadingPopup();

            var assetStatuses = new List<AssetStatusType>();
            if (ActiveAssetStatusFilterCriteria) assetStatuses.Add(AssetStatusType.Active);
            if (DeactivatedAssetStatusFilterCriteria) assetStatuses.Add(AssetStatusType.Deactivated);
            if (OutOfServiceAssetStatusFilterCriteria) assetStatuses.Add(AssetStatusType.OutOfService);
            if (ScrappedAssetStatusFilterCriteria) assetStatuses.Add(AssetStatusType.Scrapped);
            if (UTIAssetStatusFilterCriteria) assetStatuses.Add(AssetStatusType.UTI);

            var dueStatuses = new List<DueStatus>();
            if (CurrentAssetStatusFilterCriteria) dueStatuses.Add(DueStatus.Current);
            if (DueAssetStatusFilterCriteria) dueStatuses.Add(DueStatus.Due);
            if (OverdueAssetStatusFilterCriteria) dueStatuses.Add(DueStatus.Overdue);

            var certificationCheckStatuses = new List<ResultType>();
            if (CertifiedAssetStatusFilterCriteria) certificationCheckStatuses.Add(ResultType.Certified);
            if (NotCertifiedAssetStatusFilterCriteria) certificationCheckStatuses.Add(ResultType.NotCertified);
            if (UnknownAssetStatusFilterCriteria) certificationCheckStatuses.Add(ResultType.Unknown);

            // Owners and locations are split by comparing the node Type with the exact strings
            // "location" and "owner". This comparison is case-sensitive, so a node with any other
            // Type is left out of both arrays.
            SelectedLocations = SelectedOwnersAndLocations.Where(x => x.IsSelected && x.Type == "location").Select(x => IdNameValueObject.CreateNew(x.Id, x.Name)).ToArray();
            SelectedOwners = SelectedOwnersAndLocations.Where(x => x.IsSelected && x.Type == "owner").Select(x => IdNameValueObject.CreateNew(x.Id, x.Name)).ToArray();

            // An empty selection is sent to the search as null, not as an empty array.
            var selectedOwners = SelectedOwners != null && SelectedOwners.Any() ? SelectedOwners.ToArray() : null;
            var selectedLocations = SelectedLocations != null && SelectedLocations.Any() ? SelectedLocations.ToArray() : null;

            //  Needs to update the status filtering before calling the API
            UpdateStatusSelection();

            // The search type follows from the two flags UpdateStatusSelection has just set: with
            // CanSelectCertCheckStatus it is CertCheckStatus, otherwise AssetStatus. For example,
            // Certified alone gives CertCheckStatus, while Due together with Certified gives
            // AssetStatus. No date range, order number, map bounds or limit narrow the search.
            try
            {
                var result = await _domainServiceProxy.GetServiceProxy<ICertMapDomainService>(true)
                    .Search(CurrentUser.TenantId, SearchQuery, selectedOwners, selectedLocations,
                    (CanSelectAssetStatus && CanSelectCertCheckStatus) ? CertMapSearchType.CertCheckStatus : (CanSelectCertCheckStatus) ? CertMapSearchType.CertCheckStatus : CertMapSearchType.AssetStatus,
                    assetStatuses.Select(n => n.ToString()).ToArray(),
                    dueStatuses.Select(n => n.ToString()).Concat(NoScheduleAssetStatusFilterCriteria ? new[] { "No schedule" } : Array.Empty<string>()).ToArray(),
                    certificationCheckStatuses.ToArray(),
                    Array.Empty<Model.Reports.Safety.PeriodicAssetsReport.TagParamater>(),
                    null, null, null, null, null, null, null);

                // The unfiltered result is kept so that toggling a layer can filter again locally
                // without another search.
                _originalAssetLocationMetadata = new ObservableCollection<CertMapItem>(result.CertMapItems);            

                // The layer filter runs before the camera refresh, so the camera is fitted to the
                // items that are actually shown.
                ApplyLayerFilter();
                RefreshMapCamera?.Invoke();            

            }
            finally
            {
                await _loadingService.HideLoadingPopup();
            }

        }

        /// <summary>
        /// Loads this instance.
        /// </summary>
        /// <returns></returns>
        public async Task Load()
        {

            base.Load();
            await _loadingService.ShowLoadingPopup();

            // The current position is read before the first search, so it is already set when the
            // camera is refreshed.
            CurrentLocation = await _gpsCoordinateService.GetCurrent(_currentSessionService.GetGeolocationAccuracy());

            var selectedLocations = _ownerAndLocationSelectionViewModel.Nodes
                .Where(x => x.IsSelected)
                .ToList();
            
            // Only the children of the top-level nodes are passed in, so the selected roots taken
            // above are not added a second time.
            selectedLocations.AddRange(GetSelectedLocations(_ownerAndLocationSelectionViewModel.Nodes.SelectMany(x => x.Children)));

            // The collection is replaced rather than cleared, so bindings receive a change
            // notification for the new instance.
            SelectedOwnersAndLocations = new ObservableCollection<OwnerAndLocationNode>(selectedLocations);

            await ApplyFilter();

            await _loadingService.HideLoadingPopup();

        }

        #endregion [  INTERFACE METHODS  ]

        #region [  METHODS  ]

        private void ApplyLayerFilter()
        {

            var assetLocationMetadata = new ObservableCollection<CertMapItem>();
            // A null or empty search result always leaves an empty collection bound to the map,
            // never null.
            if (_originalAssetLocationMetadata == null || !_originalAssetLocationMetadata.Any())
            {
                AssetLocationMetadata = assetLocationMetadata;
                return;
            }

            // When all layers are shown, the map gets a copy of the full result in its original
            // order.
            if (ShowAssets && ShowLocations && ShowOwners)
            {
                AssetLocationMetadata = new ObservableCollection<CertMapItem>(_originalAssetLocationMetadata);
                return;
            }

            // Otherwise the items are grouped by type in the order assets, locations, owners.
            // Items of any other type are dropped whenever at least one layer is hidden.
            var list = new List<CertMapItem>();
            if (ShowAssets)
            {
                list.AddRange(_originalAssetLocationMetadata.Where(x => x.Type == CertMapItemType.Asset));
            }

            if (ShowLocations)
            {
                list.AddRange(_originalAssetLocationMetadata.Where(x => x.Type == CertMapItemType.Location));
            }

            if (ShowOwners)
            {
                list.AddRange(_originalAssetLocationMetadata.Where(x => x.Type == CertMapItemType.Customer));
            }

            AssetLocationMetadata = new ObservableCollection<CertMapItem>(list);

        }

        /// <summary>
        /// This is a depth-first walk. Each selected node is added before its selected descendants,
        /// and every level of the tree is visited whether or not its parent is selected.
        /// </summary>
        private ObservableCollection<OwnerAndLocationNode> GetSelectedLocations(IEnumerable<OwnerAndLocationNode> locations)
        {

            var selectedLocations = new List<OwnerAndLocationNode>();

            foreach (var location in locations)
            {

                if (location.IsSelected)
                {
                    selectedLocations.Add(location);
                }

                var childSelectedLocations = GetSelectedLocations(location.Children);
                if (childSelectedLocations != null && childSelectedLocations.Any())
                {
                    selectedLocations.AddRange(childSelectedLocations);
                }

            }

            return new ObservableCollection<OwnerAndLocationNode>(selectedLocations);

        }

        private void OnOwnerOrLocationRemoved(OwnerAndLocationNode ownerAndLocationNode)
        {

            // Removing a node that is not in the list does nothing and does not start a new
            // search.
            if (SelectedOwnersAndLocations.Contains(ownerAndLocationNode))
            {
                SelectedOwnersAndLocations.Remove(ownerAndLocationNode);
                ApplyFilter();
            }

        }

        private async void OnSearch(string searchQuery)
        {
            // A null or empty query does nothing.
            if (!String.IsNullOrEmpty(searchQuery))
            {
                await _alertService.ShowSuccess($"Searching using query: {searchQuery}");
            }
        }

        private async Task OnSelectOwnerAndLocation()
        {

            // Copies of the current selections are handed to the selection view model, split by
            // type, so it opens with what this screen already shows.
            _ownerAndLocationSelectionViewModel.SelectedOwners = new ObservableCollection<OwnerAndLocationNode>(
                _selectedOwnersAndLocations.Where(x => x.Type == "owner"));

            _ownerAndLocationSelectionViewModel.SelectedLocations = new ObservableCollection<OwnerAndLocationNode>(
                _selectedOwnersAndLocations.Where(x => x.Type == "location"));

            // The cast requires the injected instance to be the concrete
            // OwnerAndLocationSelectionViewModel. Any other implementation throws
            // InvalidCastException here.
            await _navigationService.NavigateModalAsync("OwnerAndLocationSelectionView", (OwnerAndLocationSelectionViewModel)_ownerAndLocationSelectionViewModel, true);

        }

        private async void OnShare()
        {

            // Nothing is exported when no items are currently shown. The export uses the
            // layer-filtered items, not the full search result.
            if (AssetLocationMetadata != null && AssetLocationMetadata.Any())
            {

                await _loadingService.ShowLoadingPopup();

                try
                {
                    // The local UTC offset is passed as whole hours. Convert.ToInt32 rounds half to
                    // even, so +5:30 (5.5) becomes 6 and +9:30 (9.5) becomes 10.
                    byte[] fileByetes = await _domainServiceProxy.GetServiceProxy<ICertMapDomainService>(_currentSessionService.GetUseConnectedServices())
                        .ExportResult(CurrentUser.TenantId, AssetLocationMetadata.ToArray(), Convert.ToInt32(TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalHours));

                    if (fileByetes != null)
                    {

                        // A new GUID file name in the temp directory keeps each export from
                        // overwriting an earlier one.
                        string fileFullName = Path.Combine(_applicationManager.ApplicationTempDirectory, $"{Guid.NewGuid()}.zip");
                        File.WriteAllBytes(fileFullName, fileByetes);
                        // The popup is closed before the share sheet opens, so it does not cover the
                        // sheet. A null export just closes the popup without sharing.
                        await _loadingService.HideLoadingPopup();

                        await _sharingService.ShareFile(fileFullName);

                    }
                    else
                    {
                        await _loadingService.HideLoadingPopup();
                    }
                }
                catch (Exception ex)
                {
                    await _loadingService.HideLoadingPopup();
                    await _alertService.ShowError(ex.Message);
                }


            }

        }

        private void UpdateStatusSelection()
        {

            // The asset and due criteria take precedence over the result criteria. If any of them
            // is set, only asset status stays selectable. Result criteria count only when none of
            // the first group is set. With no criteria at all, both groups become selectable
            // again.
            if (CurrentAssetStatusFilterCriteria || DueAssetStatusFilterCriteria ||
                OverdueAssetStatusFilterCriteria || NoScheduleAssetStatusFilterCriteria ||
                ActiveAssetStatusFilterCriteria || DeactivatedAssetStatusFilterCriteria ||
                OutOfServiceAssetStatusFilterCriteria || ScrappedAssetStatusFilterCriteria || UTIAssetStatusFilterCriteria)
            {
                CanSelectAssetStatus = true;
                CanSelectCertCheckStatus = false;
            }
            else if (CertifiedAssetStatusFilterCriteria || NotCertifiedAssetStatusFilterCriteria || UnknownAssetStatusFilterCriteria)
            {
                CanSelectAssetStatus = false;
                CanSelectCertCheckStatus = true;
            }
            else
            {
                CanSelectAssetStatus = true;
                CanSelectCertCheckStatus = true;
            }

        }

        #endregion [  METHODS  ]

    }

}
