/*
 * Holds the state for writing one RFID chip id to a set of assets. ScanRfidCommand only starts the
 * app's tag reader. The tag value arrives through OnTagRead, which the page subscribes while
 * visible, and fills ChipId. ConfirmCommand sends one edit for all asset ids through the
 * background processing service, and CancelCommand goes back.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;

using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.Mobile.Views.MassActions {
    public class AddChipIdViewModel : DomainObject, IViewModel {

        private readonly IAssetDomainService _assetDomainService;
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private readonly ICurrentUser _currentUser;

        public AddChipIdViewModel(IBackgroundProcessingService backgroundProcessingService, ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy) {
            _backgroundProcessingService = backgroundProcessingService;
            _currentUser = currentUser;
            ConfirmCommand = new AsyncCommand(OnConfirm);
            CancelCommand = new AsyncCommand(OnCancel);
            ScanRfidCommand = new RelayCommandAsync(OnScanRfid);
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(currentSessionService.GetUseConnectedServices(), null);

        }

        public string[] AssetIds { get; set; }

        public IAsyncCommand CancelCommand { get; set; }

        string _chipId;

        public string ChipId {
            get => _chipId;
            set => SetProperty(ref _chipId, value);
        }

        public IAsyncCommand ConfirmCommand { get; set; }

        public bool IsValid { get; set; } = false;

        public ICommand ScanRfidCommand { get; set; }

        public async Task Load(params object[] values) {
            // As in the barcode view model, the caller must pass a single string[] as the whole
            // params array or the cast throws.
            AssetIds = (string[])values;
        }

        public async void OnTagRead(string[] rfids) {

            // A null or empty read changes nothing; when several tags arrive at once only the
            // first is kept, e.g. ["A1", "B2"] sets ChipId to "A1".
            if (rfids == null || !rfids.Any()) return;

            ChipId = rfids.First();

        }

        async Task OnCancel() {
            await _backgroundProcessingService.GoBack();
        }

        async Task OnConfirm() {
            if (AssetIds != null && AssetIds.Any() && !string.IsNullOrEmpty(ChipId)) {
                await _backgroundProcessingService.Run(async () => {
                    // The chip id is upper-cased with the invariant culture, so "e200ab" is sent
                    // as "E200AB", and it is sent as a one-element ChipIds array for every
                    // selected asset.
                    await _assetDomainService.EditProperties(_currentUser.TenantId, new BasicAssetProperties() { ChipIds = new[] { ChipId.ToUpperInvariant() } }, AssetIds, false);
                },true);
            }
        }

        async Task OnScanRfid() {
            // The result of ReadTag is not used here; ChipId is set only by OnTagRead.
            await App.TagReader.ReadTag();
        }
    }
}
