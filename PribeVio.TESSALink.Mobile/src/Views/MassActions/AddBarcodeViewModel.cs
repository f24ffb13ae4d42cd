/*
 * Holds the state for writing one barcode to a set of assets. Load receives the asset ids. The
 * barcode is either typed or filled by ScanBarcodeCommand through the app's tag reader.
 * ConfirmCommand then sends a single edit for all the ids to the asset domain service, run through
 * the background processing service, and CancelCommand simply goes back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using PribeVio.Ignite;
using PribeVio.Ignite.Mobile.Barcode;
using PribeVio.Ignite.ViewModels;

using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.Mobile.Views.MassActions {
    public class AddBarcodeViewModel : DomainObject, IViewModel {

        private readonly IAssetDomainService _assetDomainService;
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private readonly ICurrentUser _currentUser;

        public AddBarcodeViewModel(IBackgroundProcessingService backgroundProcessingService, ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy) {
            _backgroundProcessingService = backgroundProcessingService;
            _currentUser = currentUser;
            ConfirmCommand = new AsyncCommand(OnConfirm);
            CancelCommand = new AsyncCommand(OnCancel);
            ScanBarcodeCommand = new RelayCommand(OnScanBarcode);
            // The proxy is chosen from the session's GetUseConnectedServices result once, at
            // construction, and is kept for the life of this view model.
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(currentSessionService.GetUseConnectedServices(), null);

        }

        public string[] AssetIds { get; set; }

        string _barcode;

        public string Barcode {
            get => _barcode;
            set => SetProperty(ref _barcode, value);
        }

        public IAsyncCommand CancelCommand { get; set; }

        public IAsyncCommand ConfirmCommand { get; set; }

        public bool IsValid { get; set; } = false;

        public ICommand ScanBarcodeCommand { get; set; }

        public async Task Load(params object[] values) {
            // The params array itself is cast, so the caller must pass one string[] as the whole
            // argument list, e.g. Load(ids); a call like Load("a", "b") builds an object[] and the
            // cast throws InvalidCastException.
            AssetIds = (string[])values;
        }

        async Task OnCancel() {
            await _backgroundProcessingService.GoBack();
        }

        async Task OnConfirm() {
            // With no asset ids or an empty barcode, confirm does nothing and shows no message;
            // otherwise the same barcode goes to every selected asset in one call.
            if (AssetIds != null && AssetIds.Any() && !string.IsNullOrEmpty(Barcode)) {
                await _backgroundProcessingService.Run(async () => {
                    await _assetDomainService.EditProperties(_currentUser.TenantId, new BasicAssetProperties() {Barcode = Barcode}, AssetIds, false);
                },true);
            }
        }

        async void OnScanBarcode() {
            var barcode = await App.TagReader.ReadBarcode();
            // A null or empty scan result leaves any barcode already entered unchanged.
            if (string.IsNullOrEmpty(barcode))
                return;
            Barcode = barcode;
        }
    }
}
