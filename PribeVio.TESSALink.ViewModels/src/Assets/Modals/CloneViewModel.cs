/*
 * Backs a modal that clones an asset under a new asset number. Typing a number enables cloning
 * through CanCloneAsset. Clone sends the source asset's tenant, its id and the number to the asset
 * service. On a non-null result it reports success, raises NavigateToAssetDetails with the new
 * asset, clears the input and closes the modal. Data must hold the source asset before Clone runs,
 * and Cancel clears the input and closes without a service call.
 */
namespace PribeVio.TESSALink.ViewModels.Assets.Modals
{
    using PribeVio.Ignite;
    using PribeVio.Ignite.ViewModels;
    using PribeVio.TESSALink.Domain;
    using PribeVio.TESSALink.Model.Assets;
    using PribeVio.TESSALink.ViewModels.Services;
    using System;

    public class CloneViewModel : ViewModel, ICloneViewModel
    {
        #region Private members

        private readonly IAlertService _alertService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly ILoadingService _loadingService;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Tracks whether NewAssetNumber is non-empty; the NewAssetNumber setter keeps it in step.
        /// </summary>
        private bool _canCloneAsset;
        private IAsset _data;
        private string _newAssetNumber;

        #endregion Private members

        #region Constructor(s)

        public CloneViewModel(
            ICurrentUser currentUser, IAlertService alertService, ICurrentSessionService currentSessionService, IExceptionHandlerService exceptionHandlerService,
            INavigationService navigationService, IDomainServiceProxy domainServiceProxy, ILoadingService loadingService) : base(currentUser)
        {
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));

            CancelCommand = new RelayCommand(OnCancel);
            CloneCommand = new RelayCommand(Clone);
        }

        #endregion Constructor(s)

        #region Public Event(s)

        /// <summary> Should trigger this event for hide Modal
        /// </summary>
        public event Action Close = () => { };

        /// <summary> Should trigger this event for navigation to the details of the cloned asset
        /// </summary>
        public event Action<Asset> NavigateToAssetDetails = delegate { };

        #endregion Public Event(s)

        #region Public Properties

        public RelayCommand CancelCommand { get; protected set; }

        public bool CanCloneAsset
        {
            get => _canCloneAsset;
            set => SetProperty(ref _canCloneAsset, value);
        }

        public RelayCommand CloneCommand { get; protected set; }

        public IAsset Data
        {
            get => _data;
            set => SetProperty(ref _data, value);
        }

        public string NewAssetNumber
        {
            get => _newAssetNumber;
            set
            {
                SetProperty(ref _newAssetNumber, value);
                // Recomputed on every assignment, so Clear disables cloning as well as emptying
                // the input.
                CanCloneAsset = !string.IsNullOrEmpty(_newAssetNumber);
            }
        }

        #endregion Public Properties

        #region Private Method(s)

        private void Clear()
        {
            NewAssetNumber = string.Empty;
        }

        private async void Clone()
        {
            // With an empty number the method returns without a service call or popup.
            if (!string.IsNullOrEmpty(NewAssetNumber))
            {
                try
                {
                    await _loadingService.ShowLoadingPopup();

                    var result = await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices())
                                                            .Clone(Data.TenantId, Data.Id, NewAssetNumber);

                    // A null result hides the loading popup and leaves the modal open.
                    if (result is not null)
                    {
                        await _alertService.ShowSuccess("Asset cloned successfully.");
                        // The result is cast to Asset for subscribers, who get it before the input
                        // is cleared and the modal closes. A result of another type throws and
                        // lands in the catch below.
                        NavigateToAssetDetails((Asset)result);
                        Clear();
                        await _loadingService.HideLoadingPopup();
                        await _navigationService.GoBack();
                    }
                    else
                    {
                        await _loadingService.HideLoadingPopup();
                    }
                }
                catch (Exception ex)
                {
                    // Hides the popup first, then passes the error on. The modal stays open and
                    // keeps the typed number.
                    await _loadingService.HideLoadingPopup();
                    await _exceptionHandlerService.HandleError(ex);
                }
            }
        }

        private async void OnCancel()
        {
            // Clearing first also sets CanCloneAsset back to false.
            Clear();

            await _navigationService.GoBack();
        }

        #endregion Private Method(s)
    }
}
