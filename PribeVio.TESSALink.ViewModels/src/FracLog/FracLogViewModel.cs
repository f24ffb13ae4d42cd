/*
 * Looks up an asset by the serial number the user types, finds the in-progress pallet that holds
 * it, and hands that pallet's passing assets to subscribers of AddAssetToMyList. OnSearch runs
 * this as a chain: an asset search, a pallet search filtered by status, a filter on each pallet
 * item's form status, and a final fetch of full asset records by id. When a step finds nothing, it
 * shows a translated warning and stops. Any exception is shown as an error alert. The loading
 * popup is hidden in finally, so it closes on every path. Cancel, Close and a successful search
 * all clear the criteria and navigate back.
 */
using System;
using System.Linq;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Pallets;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;

namespace PribeVio.TESSALink.ViewModels.FracLog
{
    public class FracLogViewModel : ViewModel, IFracLogViewModel
    {
        #region Declarations
        private readonly IAlertService _alertService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly ILoadingService _loadingService;
        private readonly INavigationService _navigationService;
        private readonly ITranslationService _translationService;
        private ICurrentUser _currentUser;
        private string _serialNumberSearchCriteria;
        #endregion

        public FracLogViewModel(
            ICurrentUser currentUser,
            IAlertService alertService,
            ITranslationService translationService,
            INavigationService navigationService, 
            ILoadingService loadingService,
            ICurrentSessionService currentSessionService, 
            IDomainServiceProxy domainServiceProxy) : base(currentUser)
        {
            // Each dependency is null-checked here, so a missing service fails at construction
            // with its parameter name instead of later inside a command.
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));
            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));

            // CancelCommand and CloseCommand share OnCancel, so both clear the criteria and go
            // back.
            SearchCommand = new RelayCommand(OnSearch);
            CancelCommand = new RelayCommand(OnCancel);
            CloseCommand =new RelayCommand(OnCancel);
        }

        /// <summary>
        /// The empty delegate lets the event be raised without a null check when nothing is
        /// subscribed.
        /// </summary>
        public event Action<IAssetProjection[]> AddAssetToMyList = delegate { };
        public RelayCommand CancelCommand { get; set; }
        public RelayCommand CloseCommand { get; set; }

        public RelayCommand SearchCommand { get; set; }

        public string SerialNumberSearchCriteria
        {
            get => _serialNumberSearchCriteria;
            set => _serialNumberSearchCriteria = value;
        }

        public async void Load()
        {
        }

        private void OnCancel()
        {
            // The criteria are cleared before GoBack, so the field is empty if this view is shown
            // again.
            SerialNumberSearchCriteria = string.Empty;
            _navigationService.GoBack();
        }

        private async void OnSearch()
        {
            // Null or empty criteria end the search before the loading popup is shown, so no hide
            // is needed on this path.
            if (string.IsNullOrEmpty(SerialNumberSearchCriteria))
            {
                return;
            }

            try
            {
                await _loadingService.ShowLoadingPopup();

                // The service proxy is chosen by the current application mode, and only the first
                // asset returned is used.
                var assetSearch = await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(
                        _currentSessionService.CurrentApplicationMode.Mode)
                    .SearchByNumberOrSerialNumber(_currentUser.TenantId, SerialNumberSearchCriteria, 1,1,true, false, false, true);
                var asset = assetSearch.FirstOrDefault();

                if (asset == null)
                {
                    // The serial number is joined into the text before translation, so the string
                    // passed to Translate differs for every search.
                    await _alertService.ShowMessage(
                        _translationService.Translate("Warning"),
                        _translationService.Translate("Asset " + SerialNumberSearchCriteria + " not found."));
                    return;
                }

                // The pallet search asks only for pallets whose status equals InProgress.
                var searchCriteria = SearchCriteria<Pallet>.CreateNew();
                searchCriteria.AddItem(
                    "status",
                    SearchCriteriaOperation.Equal,
                    PalletStatusType.InProgress);

                // Only pallets still in progress (checked in) are searched.
                var pallets = await _domainServiceProxy
                    .GetServiceProxy<IPalletDomainService>(_currentSessionService.CurrentApplicationMode.Mode)
                    .Search(_currentUser.TenantId, searchCriteria);
                // Among in-progress pallets that hold an item with the asset's id, the one with
                // the latest CompletedDate wins. For example, with dates D1 < D2 the D2 pallet is
                // chosen.
                var pallet = pallets.Where(n =>
                        n.Items.Any(x => x.AssetId == (asset as AssetProjection).Id))
                    .OrderByDescending(n => n.CompletedDate)
                    .FirstOrDefault();

                if (pallet == null)
                {
                    await _alertService.ShowMessage(
                        _translationService.Translate("Warning"), 
                        _translationService.Translate("Pallet related with Asset " + SerialNumberSearchCriteria +
                                                      " not found."));
                    return;
                }

                // An item with an assemble/disassemble form is judged only by that form's status.
                // Otherwise the wall-thickness form decides. So an item whose assemble form passed
                // is included whatever its wall-thickness result.
                var assetIds = pallet.Items
                    .Where(n => n.AssembleDisassembleForm != null
                        ? n.AssembleDisassembleForm.Status == FormStatus.Pass
                        : n.WallThicknessForm.Status == FormStatus.Pass)
                    .Select(n => n.AssetId).ToArray();
                if (assetIds.Length == 0)
                {
                    await _alertService.ShowMessage(
                        _translationService.Translate("Warning"), 
                        _translationService.Translate("There is no Asset to add based on this search."));
                    return;
                }

                // Full asset records for the passing ids are fetched through the same
                // mode-specific proxy before being handed on.
                var assetResult = await _domainServiceProxy
                        .GetServiceProxy<IAssetDomainService>(_currentSessionService.CurrentApplicationMode.Mode)
                        .GetByIds(_currentUser.TenantId, assetIds, true);

                // Navigation back and clearing of the criteria happen before subscribers receive
                // the assets.
                OnCancel();
                SerialNumberSearchCriteria = string.Empty;
                AddAssetToMyList(assetResult);
            }
            catch (Exception ex)
            {
                // A failure anywhere in the chain, including in the proxy calls, is shown as its
                // exception message.
                await _alertService.ShowError(ex.Message);
            }
            finally
            {
                // This also runs on the early returns inside try, so each warning path still hides
                // the popup.
                await _loadingService.HideLoadingPopup();
            }
        }
    }
}
