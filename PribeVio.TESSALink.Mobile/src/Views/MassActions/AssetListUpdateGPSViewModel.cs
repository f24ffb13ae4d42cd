/*
 * Drives the mass action that writes the device's current position onto a set of assets. Load
 * stores the ids, creates ReadPositionCommand and reads the position once. The user can read it
 * again, and each read replaces GpsCoordinate, which also refreshes the CurrentPosition text.
 * ConfirmCommand sends that one coordinate as a property edit for all ids through the background
 * processing service. CancelCommand only goes back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
    /// <summary>
    /// Stamps the device position on every chosen asset at once.
    /// </summary>
    public class AssetListUpdateGPSViewModel : DomainObject, IViewModel {

        private readonly IAssetDomainService _assetDomainService;
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private readonly ICurrentUser _currentUser;

        public AssetListUpdateGPSViewModel(IBackgroundProcessingService backgroundProcessingService, ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy) {
            _backgroundProcessingService = backgroundProcessingService;
            _currentUser = currentUser;
            ConfirmCommand = new AsyncCommand(OnConfirm);
            CancelCommand = new AsyncCommand(OnCancel);
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(currentSessionService.GetUseConnectedServices(), null);
        }

        public string[] AssetIds { get; set; }

        public IAsyncCommand CancelCommand { get; set; }

        public IAsyncCommand ConfirmCommand { get; set; }

        public bool IsValid { get; set; } = false;

        string _message;

        public string Message {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        async Task OnCancel() {
            await _backgroundProcessingService.GoBack();
        }

        GpsCoordinate _gpsCoordinate;

        public GpsCoordinate GpsCoordinate {
            get => _gpsCoordinate;
            set {
                // CurrentPosition is computed from this value, so its change is raised here as
                // well; otherwise the shown text would go stale.
                SetProperty(ref _gpsCoordinate, value);
                OnPropertyChanged(nameof(CurrentPosition));
            }
        }

        /// <summary>
        /// Before a successful read this shows the translated PositionNotRead text; a coordinate of
        /// 52.1 and 5.3 shows as "52.1, 5.3".
        /// </summary>
        public string CurrentPosition => GpsCoordinate == null
            ? App.TranslationService.Translate("PositionNotRead")
            : $"{GpsCoordinate.Latitude}, {GpsCoordinate.Longitude}";

        public ICommand ReadPositionCommand { get; set; }

        /// <summary>
        /// The asset ids arrive as the params array itself (a string array); the position is read
        /// right away so the user sees what will be stored.
        /// </summary>
        public async Task Load(params object[] values) {
            // Load expects a string[] passed as the params array itself; other arguments make this
            // cast throw.
            AssetIds = (string[])values;
            // The command is created here rather than in the constructor, so it is null until Load
            // runs.
            ReadPositionCommand = new AsyncCommand(OnReadPosition);
            Message = $"{App.TranslationService.Translate("UpdateGpsOf")} {AssetIds.Length} {App.TranslationService.Translate("Asset")}(s)";
            // This read is awaited, so Load finishes only after the first read.
            await OnReadPosition();
        }

        async Task OnReadPosition() {
            // A null result clears the position, and OnConfirm then refuses to store anything.
            GpsCoordinate = await App.GeolocationService.GetCurrent();
        }

        /// <summary>
        /// Without a position nothing is stored: the user is told to read it again.
        /// </summary>
        async Task OnConfirm() {
            if (GpsCoordinate == null) {
                await App.AlertService.ShowMessage("Warning", "The current position could not be read. Please try again.");
                return;
            }
            // With null or empty ids nothing is sent.
            if (AssetIds != null && AssetIds.Any()) {
                await _backgroundProcessingService.Run(async () => {
                    // The coordinate is read when the work runs, and that same coordinate goes to
                    // every asset.
                    await _assetDomainService.EditProperties(_currentUser.TenantId, new BasicAssetProperties() { GpsCoordinate = GpsCoordinate }, AssetIds, false);
                }, true);
            }
        }
    }
}
