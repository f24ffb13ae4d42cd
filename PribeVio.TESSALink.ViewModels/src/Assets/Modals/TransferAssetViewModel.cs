namespace PribeVio.TESSALink.ViewModels.Assets.Modals
{
    #region Using Directives

    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Threading.Tasks;
    using PribeVio.Ignite;
    using PribeVio.Ignite.Search;
    using PribeVio.Ignite.ViewModels;
    using PribeVio.TESSALink.Domain;
    using PribeVio.TESSALink.Model.Assets;
    using PribeVio.TESSALink.Model.Locations;
    using PribeVio.TESSALink.ViewModels.MainContents;
    using PribeVio.TESSALink.ViewModels.Services;
    using PribeVio.TESSALink.ViewModels.Services.Translations;

    #endregion

    /// <summary>Represents the view model for the Transfer Asset screen of the TESSALink system.</summary>
    /// <seealso cref="PribeVio.Ignite.ViewModels.ViewModel" />
    /// <seealso cref="PribeVio.TESSALink.ViewModels.Assets.Modals.ITransferAssetViewModel" />
    public class TransferAssetViewModel : ViewModel, ITransferAssetViewModel
    {
        #region Fields

        /// <summary>The alert service.</summary>
        private readonly IAlertService _alertService;
        /// <summary>The Current Session Service.</summary>
        private readonly ICurrentSessionService _currentSessionService;
        /// <summary>The Domain Service Proxy.</summary>
        private readonly IDomainServiceProxy _domainServiceProxy;
        /// <summary>The exception handler service.</summary>
        private readonly IExceptionHandlerService _exceptionHandlerService;
        /// <summary>
        /// Not null once the constructor returns; the constructor throws when no loading service is
        /// given.
        /// </summary>
        private readonly ILoadingService _loadingService;
        /// <summary>The navigation service.</summary>
        private readonly INavigationService _navigationService;
        /// <summary>The Translation Service.</summary>
        private readonly ITranslationService _translationService;
        /// <summary>The can select location</summary>
        private bool _canSelectLocation;
        /// <summary>The can transfer.</summary>
        private bool _canTransfer;
        /// <summary>The can update asset.</summary>
        private bool _canUpdateAsset;
        /// <summary>The data.</summary>
        private ObservableCollection<IAssetProjection> _data;
        /// <summary>The has assets that are not created by my facility.</summary>
        private bool _hasAssetsNotCreatedByMe = true;
        /// <summary>The is mass action</summary>
        private bool _isMassAction;
        /// <summary>The selected owner caches the selected owner for later if not confirmed</summary>
        private IdNameValueObject? _lastSelectedOwner;
        /// <summary>The locations list</summary>
        private ObservableCollection<ILocation>? _locations;
        /// <summary>The move all relationship.</summary>
        private bool _moveAllRelationship;
        /// <summary>The select owner.</summary>
        private IdNameValueObject? _selectedOwner;
        /// <summary>The selected location.</summary>
        private IdNameValueObject? _seletedLocation;
        #endregion

        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="TransferAssetViewModel" /> class.</summary>
        /// <param name="currentUser">The current user.</param>
        /// <param name="navigationService">The navigation service.</param>
        /// <param name="alertService">The alert service.</param>
        /// <param name="currentSessionService">The Current Session Service.</param>
        /// <param name="exceptionHandlerService">The exception handler service.</param>
        /// <param name="translationService">The translation service.</param>
        /// <exception cref="TESSALinkException">
        ///     navigationService
        ///     or
        ///     alertService
        ///     or
        ///     exceptionHandlerService
        ///     or
        ///     translationService
        /// </exception>
        public TransferAssetViewModel(INavigationService navigationService,
                                      IAlertService alertService,
                                      ICurrentUser currentUser,
                                      ICurrentSessionService currentSessionService,
                                      IDomainServiceProxy domainServiceProxy,
                                      IExceptionHandlerService exceptionHandlerService,
                                      ILoadingService loadingService,
                                      ITranslationService translationService) : base(currentUser)
        {
            // Each dependency is checked up front, so a missing service fails at construction
            // instead of inside a command.
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _exceptionHandlerService = exceptionHandlerService ??
                                       throw new TESSALinkException(nameof(exceptionHandlerService));

            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));

            // The commands are built before the selection properties are reset below, so command
            // state exists before any setter runs.
            CancelCommand = new RelayCommand(OnCancel);
            TransferAssetCommand = new RelayCommand(OnTransferAsset, () => CanTransfer);
            ClearOwnerCommand = new RelayCommand(OnClearOwner);
            ClearLocationCommand = new RelayCommand(OnClearLocation);
            // Setting SelectedOwner to null clears the location again, sets CanSelectLocation to
            // false and skips the location search.
            SelectedLocation = null;
            SelectedOwner = null;
            // Remembers the cached owner so that Cancel can put it back if the user picks a
            // different owner without confirming.
            _lastSelectedOwner = _currentSessionService.GetCachedOwner();
        }
        #endregion

        #region Public Events

        /// <summary>Occurs when [mass action completed].</summary>
        public event Action MassActionCompleted = () => { };

        #endregion

        #region  Public Properties

        /// <summary>Gets or sets the cancel command.</summary>
        /// <value>The cancel command.</value>
        public RelayCommand CancelCommand { get; protected set; }

        /// <summary>Gets or sets a value indicating whether [can select location].</summary>
        /// <value><c>true</c> if [can select location]; otherwise, <c>false</c>.</value>
        public bool CanSelectLocation
        {
            get => _canSelectLocation;
            set => SetProperty(ref _canSelectLocation, value);
        }

        /// <summary>Gets or sets a value indicating whether this instance can transfer.</summary>
        /// <value><c>true</c> if this instance can transfer; otherwise, <c>false</c>.</value>
        public bool CanTransfer
        {
            get => _canTransfer;
            set => SetProperty(ref _canTransfer, value);
        }

        /// <summary>Gets or sets a value indicating whether this instance can update asset.</summary>
        /// <value><c>true</c> if this instance can update asset; otherwise, <c>false</c>.</value>
        public bool CanUpdateAsset
        {
            get => _canUpdateAsset;
            set => SetProperty(ref _canUpdateAsset, value);
        }

        /// <summary>Gets a value indicating whether this instance can update location.</summary>
        /// <value><c>true</c> if this instance can update location; otherwise, <c>false</c>.</value>
        public bool CanUpdateLocation => HasPermission("update:asset-location") && HasSingleOwner;

        /// <summary>Gets or sets the clear location command.</summary>
        /// <value>The clear location command.</value>
        public RelayCommand ClearLocationCommand { get; protected set; }

        /// <summary>Gets or sets the clear owner command.</summary>
        /// <value>The clear owner command.</value>
        public RelayCommand ClearOwnerCommand { get; protected set; }

        /// <summary>Gets or sets the data.</summary>
        /// <value>The data.</value>
        public ObservableCollection<IAssetProjection> Data
        {
            get => _data;
            set => SetProperty(ref _data, value);
        }

        /// <summary>Gets or sets the has only assets created by my facility.</summary>
        /// <value>The has only assets created by my facility.</value>
        public bool HasOnlyAssetsCreatedByMe
        {
            // Backed by a field named for the opposite meaning. The value is what Load computes,
            // which is true only when no selected asset belongs to another tenant.
            get => _hasAssetsNotCreatedByMe;
            set => SetProperty(ref _hasAssetsNotCreatedByMe, value);
        }

        /// <summary>Gets a value indicating whether this instance has single owner.</summary>
        /// <value><c>true</c> if this instance has single owner; otherwise, <c>false</c>.</value>
        public bool HasSingleOwner => Data.Select(x => x.OwnerId).Distinct().Count() == 1;

        /// <summary>Gets or sets a value indicating whether this instance is mass action.</summary>
        /// <value><c>true</c> if this instance is mass action; otherwise, <c>false</c>.</value>
        public bool IsMassAction
        {
            get => _isMassAction;
            set => SetProperty(ref _isMassAction, value);
        }

        /// <summary>Gets the locations.</summary>
        /// <value>The locations.</value>
        public ObservableCollection<ILocation>? Locations
        {
            get => _locations;
            set => SetProperty(ref _locations, value);
        }

        /// <summary>Gets or sets a value indicating whether [move all relationship].</summary>
        /// <value><c>true</c> if [move all relationship]; otherwise, <c>false</c>.</value>
        public bool MoveAllRelationship
        {
            get => _moveAllRelationship;
            set => SetProperty(ref _moveAllRelationship, value);
        }

        /// <summary>Gets the owners.</summary>
        /// <value>The owners.</value>
        public ObservableCollection<IdNameValueObject> Owners => MainContentsViewModel.AllTenants;

        /// <summary>Gets the selected location.</summary>
        [Required]
        [Display(Name = "Location")]
        public IdNameValueObject? SelectedLocation
        {
            get => _seletedLocation;
            set
            {
                SetProperty(ref _seletedLocation, value);
                // Transfer depends only on a location being chosen; a location can only be picked
                // after an owner, because changing the owner clears it.
                CanTransfer = _seletedLocation != null;
            }
        }

        /// <summary>Gets or sets the select owner.</summary>
        /// <value>The select owner.</value>
        [Required]
        [Display(Name = "Owner")]
        public IdNameValueObject? SelectedOwner
        {
            get => _selectedOwner;
            set
            {
                SetProperty(ref _selectedOwner, value);
                // A new owner invalidates the previous location, so it is cleared before the
                // owner's locations are loaded.
                OnClearLocation();
                CanSelectLocation = _selectedOwner != null;
                if (CanSelectLocation)
                {
                    ILocationDomainService locationDomainService =
                            _domainServiceProxy.GetServiceProxy<ILocationDomainService>
                                                    (_currentSessionService.GetUseConnectedServices());

                    // Blocks the calling thread until the search finishes, because property
                    // setters cannot await. The list is filtered by the new owner's Id.
                    try
                    {
                        ILocation[]?
                            locations = Task.Run(async () =>
                                                     await locationDomainService.Search
                                                         (_selectedOwner.Id, new SearchCriteria<Location>(), false))
                                            .Result;

                        // Locations are shown sorted by name.
                        Locations =
                            new ObservableCollection<ILocation>(locations.OrderBy(x => x.Name));
                    }
                    catch (Exception ex)
                    {
                        // No locations are offered for an owner whose locations could not be loaded.
                        Locations = new ObservableCollection<ILocation>();
                        _ = _exceptionHandlerService.HandleError(ex.InnerException ?? ex);
                    }
                }
            }
        }

        /// <summary>Gets or sets the transfer asset command.</summary>
        /// <value>The transfer asset command.</value>
        public RelayCommand TransferAssetCommand { get; protected set; }
        #endregion

        #region Public Methods and Operators

        /// <summary>Loads this instance.</summary>
        public async Task Load()
        {
            await _loadingService.ShowLoadingPopup();
            try
            {
                SelectedOwner = null;
                CanUpdateAsset = HasPermission("update:asset");
                // The cast assumes every item in Data is an AssetProjection; any other
                // IAssetProjection throws here.
                HasOnlyAssetsCreatedByMe = !_data.Any(x => ((AssetProjection)x).TenantId != CurrentUser.TenantId);

                // The owner is preselected only when all assets share one owner. With Data empty there
                // are no distinct owners, so HasSingleOwner is already false.
                if (HasSingleOwner && _data.Count > 0)
                {
                    // SingleOrDefault yields null when the owner is not in AllTenants, which leaves no
                    // owner selected; it throws if two tenants share that Id.
                    SelectedOwner = Owners.SingleOrDefault(x => x.Id == _data.First().OwnerId);
                }

                // The cached owner is read again after the selection above, in case the session cache
                // changed since construction.
                _lastSelectedOwner = _currentSessionService.GetCachedOwner();
            }
            finally
            {
                await _loadingService.HideLoadingPopup();
            }
        }

        /// <summary>Called when [cancel].</summary>
        public async void OnCancel()
        {
            // The cached owner is restored only when both values are present and they differ,
            // which undoes an unconfirmed owner change.
            if (_lastSelectedOwner != null && SelectedOwner != null &&
                _lastSelectedOwner.Id != SelectedOwner.Id)
            {
                _currentSessionService.SetOwnerCache(_lastSelectedOwner);
            }
            await _navigationService.GoBack();
        }

        /// <summary>Called when [clear location].</summary>
        public void OnClearLocation() { SelectedLocation = null; }

        /// <summary>Called when [clear owner].</summary>
        public void OnClearOwner()
        {
            SelectedLocation = null;
            SelectedOwner = null;
        }

        /// <summary>Called when [transfer asset].</summary>
        public async void OnTransferAsset()
        {
            // Checked again here because the handler can be invoked even when the command is
            // disabled.
            if (CanTransfer)
            {
                string msg = _translationService.Translate("AreyousureyouwanttotransferallassetsfromMyList");

                // A single-asset transfer uses its own confirmation text instead of the bulk "My
                // List" wording.
                if (!IsMassAction)
                {
                    msg = _translationService.Translate("AreYouSureYouWantToTransferThisAsset");
                }

                if (await _alertService.ShowYesNoQuestion(msg))
                {
                    try
                    {
                        await _loadingService.ShowLoadingPopup();
                        // CanTransfer guarantees a location, and a location can only be chosen
                        // after an owner, so both Ids are set here.
                        var basicAssetProperties = new
                            BasicAssetProperties { OwnerId = SelectedOwner.Id, LocationId = SelectedLocation.Id };

                        await _domainServiceProxy.GetServiceProxy<IAssetDomainService>
                                                     (_currentSessionService.GetUseConnectedServices())
                                                 .EditProperties(CurrentUser.TenantId,
                                                                 basicAssetProperties,
                                                                 this.Data.Select(x => ((DomainEntity)x).Id).ToArray(),
                                                                 MoveAllRelationship);

                        // Listeners are told before the success alert so they can refresh behind
                        // it.
                        MassActionCompleted.Invoke();
                        await _loadingService.HideLoadingPopup();
                        string suceessMsg = _translationService.Translate("AssetsfromMyListtransferredsuccessfully");

                        if (!IsMassAction)
                        {
                            suceessMsg = _translationService.Translate("AssetTransferredSuccessfully");
                        }

                        await _alertService.ShowSuccess(suceessMsg);
                        Clear();
                        await _navigationService.GoBack();
                    }
                    catch (Exception ex)
                    {
                        // The popup is hidden on failure too, so the overlay does not stay on
                        // screen after an error.
                        await _loadingService.HideLoadingPopup();
                        await _exceptionHandlerService.HandleError(ex);
                    }
                }
            }
        }

        /// <summary>Clears the fields.</summary>
        private void Clear()
        {
            // The owner is cleared first, and that already clears the location; the second line
            // only restates it.
            SelectedOwner = null;
            SelectedLocation = null;
        }

        #endregion
    }
}
