/*
 * Drives a modal that checks a whole list of assets in or out in one batch. Load fetches each
 * asset's latest check record, marks each asset's checked-out state and sets two flags that tell
 * whether the list already holds checked-in or checked-out assets. OnCheckIn and OnCheckOut read
 * those flags and refuse a batch that would repeat a state. Check-out goes through the SelectUser
 * event, whose handler receives OnUserSelected as its callback. The signed-in user's record is
 * looked up on first need and kept in _user for every later record.
 */
namespace PribeVio.TESSALink.ViewModels.Assets.Modals
{
    using PribeVio.Ignite;
    using PribeVio.Ignite.ViewModels;
    using PribeVio.TESSALink.Domain;
    using PribeVio.TESSALink.Model.Assets;
    using PribeVio.TESSALink.Model.AssetCheckInOuts;
    using PribeVio.TESSALink.ViewModels.Login;
    using PribeVio.TESSALink.ViewModels.Services;
    using PribeVio.TESSALink.ViewModels.Services.Translations;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;

    public class CheckInOutViewModel : ViewModel, ICheckInOutViewModel
    {
        #region Private members

        private readonly IAlertService _alertService;
        private readonly IApplicationManager _applicationManager;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly ILoadingService _loadingService;
        private readonly INavigationService _navigationService;
        private readonly ITranslationService _translationService;
        /// <summary>
        /// Set by the caller before Load runs. Every write sends all of its ids as one batch, and
        /// removing an asset assigns a new collection rather than editing this one.
        /// </summary>
        private ObservableCollection<IAssetProjection> _assets;
        /// <summary>
        /// Starts true. Only a Load over a non-empty list sets it false, in its finally block.
        /// </summary>
        private bool _isLoading = true;
        /// <summary>
        /// Set by Load when at least one asset's latest state is check-in, with assets that have no
        /// history counted as checked in. OnCheckIn refuses the batch while this is true.
        /// </summary>
        private bool _listHasCheckedIn;
        /// <summary>
        /// Set by Load when at least one asset's latest state is check-out. OnCheckOut refuses the
        /// batch while this is true.
        /// </summary>
        private bool _listHasCheckedOut;
        private string _title;
        /// <summary>
        /// Signed-in user's record, found by tenant and authentication provider id. It is the
        /// author of every record this class builds.
        /// </summary>
        private IUser _user;

        #endregion Private members

        #region Public Constructor(s)

        public CheckInOutViewModel(
            IAlertService alertService, IApplicationManager applicationManager, ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy,
            IExceptionHandlerService exceptionHandlerService, ILoadingService loadingService, INavigationService navigationService,
            ITranslationService translationService) : base(currentUser)
        {
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));
            _applicationManager = applicationManager ?? throw new TESSALinkException(nameof(applicationManager));

            CheckInCommand = new RelayCommand(OnCheckIn);
            CheckOutCommand = new RelayCommand(OnCheckOut);
            CancelCommand = new RelayCommand(OnCancel);
            RemoveAssetFromListCommand = new RelayCommand<IAsset>(OnRemoveAssetFromList);
            BackCommand = new RelayCommand(OnBack);
        }

        #endregion Public Constructor(s)

        #region Public Event(s)

        /// <summary>
        /// Raised by OnCheckOut to ask the view for a recipient. The handler gets the title, label,
        /// cancel and select texts in that order, plus OnUserSelected as its callback. A check-out
        /// is written only when that callback gets a non-null user.
        /// </summary>
        public event Func<string, string, string, string, Action<IdNameValueObject>, Task<IdNameValueObject>> SelectUser = (titleText, labelText, cancelButtonText, selectButtonText, onItemSelected) => null;

        #endregion Public Event(s)

        #region Public Properties

        public ObservableCollection<IAssetProjection> Assets
        {
            get => _assets;
            set => SetProperty(ref _assets, value);
        }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand CancelCommand { get; protected set; }
        /// <summary>
        /// Each action needs its own permission and an online login. With any other login type
        /// neither action is allowed, whatever the permissions.
        /// </summary>
        public bool CanCheckIn => HasPermission("check-in:asset") && _applicationManager.LoginType == LoginType.Online;
        public bool CanCheckOut => HasPermission("check-out:asset") && _applicationManager.LoginType == LoginType.Online;
        public RelayCommand CheckInCommand { get; protected set; }
        public RelayCommand CheckOutCommand { get; protected set; }
        public bool IsLoading { get => _isLoading; set => SetProperty(ref _isLoading, value); }
        public RelayCommand<IAsset> RemoveAssetFromListCommand { get; protected set; }
        public string Title { get => _title; set => SetProperty(ref _title, value); }

        #endregion Public Properties

        #region Public Methods

        public async Task Load()
        {
            Title = _translationService.Translate("CheckOut-In");

            // An empty or missing list clears both flags, so neither action is blocked. It also
            // skips the service calls and leaves IsLoading as it was.
            if (Assets == null || !Assets.Any())
            {
                _listHasCheckedOut = false;
                _listHasCheckedIn = false;
                return;
            }

            IsLoading = true;

            try
            {
                // Filled only while null. The same lookup appears in OnCheckIn and OnUserSelected,
                // so whichever of them runs first fills it.
                _user ??= await _domainServiceProxy.GetServiceProxy<IUserDomainService>(_currentSessionService.GetUseConnectedServices())
                                                    .GetByAuthenticationProviderUserId(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);

                // One call fetches the latest record for all asset ids. Assets with no record yet
                // are simply absent from the result.
                var checkInOuts = await _domainServiceProxy.GetServiceProxy<IAssetCheckInOutDomainService>(_currentSessionService.GetUseConnectedServices())
                                                    .GetLatestByAsset(CurrentUser.TenantId, Assets.Select(x => x.Id).ToArray());

                foreach (AssetProjection asset in Assets)
                {
                    AssetCheckOperationType? operationType = checkInOuts.FirstOrDefault(x => x.AssetId == asset.Id)?.OperationType;

                    // An asset with no history counts as checked in. A CheckIn record in the
                    // current user's name is appended to the local array, so it joins the grouping
                    // below, but it is never saved.
                    if (!operationType.HasValue)
                    {
                        var checkInOutList = checkInOuts.ToList();

                        checkInOutList.Add(AssetCheckInOut.CreateNew(
                            asset.TenantId, asset.Id,
                            IdNameValueObject.CreateNew(_user.Id, _user.FirstName + " " + _user.LastName),
                            DateTime.UtcNow,
                            AssetCheckOperationType.CheckIn, null));

                        checkInOuts = checkInOutList.ToArray();
                    }

                    // This uses operationType from before the append, so an asset without history
                    // gets false.
                    asset.IsCheckedOut = operationType == AssetCheckOperationType.CheckOut;
                }

                // Example: A (latest CheckOut), B (latest CheckIn) and C (no record) give a
                // CheckOut record, a CheckIn record and C's added CheckIn. That makes two groups,
                // so both flags are true and both actions are blocked. Without A, only the CheckIn
                // group remains, so check-out is allowed and check-in is refused.
                var groups = checkInOuts.GroupBy(x => x.OperationType);

                if (groups.Count() == 0)
                {
                    _listHasCheckedOut = false;
                    _listHasCheckedIn = true;
                }
                else if (groups.Count() == 1)
                {
                    _listHasCheckedOut = groups.First().Key == AssetCheckOperationType.CheckOut;
                    _listHasCheckedIn = groups.First().Key == AssetCheckOperationType.CheckIn;
                }
                else
                {
                    _listHasCheckedOut = true;
                    _listHasCheckedIn = true;
                }
            }
            finally
            {
                // Load has no catch, so a failure reaches the caller after IsLoading is reset.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Command target for Cancel; it closes the modal without writing anything.
        /// </summary>
        public async void OnCancel()
            => await _navigationService.GoBack();

        public async void OnCheckIn()
        {
            try
            {
                // Any asset already checked in blocks the batch, so a check-in only goes ahead
                // when every asset's latest state is check-out.
                if (_listHasCheckedIn)
                {
                    await _alertService.ShowError(_translationService.Translate("ThisOperationCannotBePerformedBecauseThereAreAlreadyCheckedInAssetsInTheList"));
                    return;
                }

                // The finally block hides the popup on every exit, including the early return
                // above, where it was never shown.
                await _loadingService.ShowLoadingPopup();

                _user ??= await _domainServiceProxy.GetServiceProxy<IUserDomainService>(_currentSessionService.GetUseConnectedServices())
                                                    .GetByAuthenticationProviderUserId(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);

                // For check-in, the current user is both the author and the checked-by value. The
                // record is sent once, together with every asset id in the list.
                var checkInOut = AssetCheckInOut.CreateNew(
                                CurrentUser.TenantId, "id",
                                IdNameValueObject.CreateNew(_user.Id, _user.FirstName + " " + _user.LastName),
                                DateTime.UtcNow,
                                AssetCheckOperationType.CheckIn, IdNameValueObject.CreateNew(_user.Id, _user.FirstName + " " + _user.LastName));

                await _domainServiceProxy.GetServiceProxy<IAssetCheckInOutDomainService>(_currentSessionService.GetUseConnectedServices())
                                        .CreateNew(CurrentUser.TenantId, Assets.Select(x => x.Id).ToArray(), checkInOut);

                await _alertService.ShowSuccess(_translationService.Translate("AssetsCheckedInSuccessfully"));
                // The modal closes only after a successful write. On failure the error handler
                // runs and the modal stays open.
                await _navigationService.GoBack();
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

        public async void OnCheckOut()
        {
            try
            {
                // This mirrors the check-in guard: any asset already checked out blocks the whole
                // batch.
                if (_listHasCheckedOut)
                {
                    await _alertService.ShowError(_translationService.Translate("ThisOperationCannotBePerformedBecauseThereAreAlreadyCheckedOutAssetsInTheList"));
                    return;
                }

                // Nothing is written here. The popup and the service call are left to
                // OnUserSelected, which the handler is given to call with the chosen user.
                await SelectUser(_translationService.Translate("CheckOut"),
                                _translationService.Translate("CheckOutTo"),
                                _translationService.Translate("Cancel"),
                                _translationService.Translate("CheckOut"),
                                OnUserSelected);
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        public async void OnUserSelected(IdNameValueObject checkedBy)
        {
            try
            {
                // A null choice ends the flow with nothing written, though the finally block still
                // calls HideLoadingPopup.
                if (checkedBy == null)
                    return;

                await _loadingService.ShowLoadingPopup();

                _user ??= await _domainServiceProxy.GetServiceProxy<IUserDomainService>(_currentSessionService.GetUseConnectedServices())
                                                    .GetByAuthenticationProviderUserId(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);

                // The current user is the author and checkedBy holds the chosen recipient, unlike
                // check-in, where both are the current user.
                var checkInOut = AssetCheckInOut.CreateNew (
                                CurrentUser.TenantId, "id",
                                IdNameValueObject.CreateNew(_user.Id, _user.FirstName + " " + _user.LastName),
                                DateTime.UtcNow,
                                AssetCheckOperationType.CheckOut, checkedBy);

                await _domainServiceProxy.GetServiceProxy<IAssetCheckInOutDomainService>(_currentSessionService.GetUseConnectedServices())
                                        .CreateNew(CurrentUser.TenantId, Assets.Select(x => x.Id).ToArray(), checkInOut);

                await _alertService.ShowSuccess(_translationService.Translate("AssetsCheckedOutSuccessfully"));
                await _navigationService.GoBack();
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

        private async void OnBack()
        {
            await _navigationService.GoBack();
        }
        #endregion Public Methods

        #region Private Methods
        private async void OnRemoveAssetFromList(IAssetProjection asset)
        {
            try
            {
                // Only an instance of the concrete Asset type is removed; any other projection is
                // ignored.
                if (asset is Asset)
                {
                    // A new collection is assigned, so the setter raises a change for the whole
                    // list. Load then recomputes the flags for the assets that remain, and an
                    // empty result clears both flags.
                    Assets = new ObservableCollection<IAssetProjection>(Assets.Where(x => x.Id != asset.Id));

                    await Load();
                }
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
            finally
            {
                // Hides the popup even though this method never shows it.
                await _loadingService.HideLoadingPopup();
            }
        }
        #endregion Private Methods
    }
}
