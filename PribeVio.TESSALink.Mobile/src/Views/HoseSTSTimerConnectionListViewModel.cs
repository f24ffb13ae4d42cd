/*
 * Backs the page where a found asset is connected to a hose string at a chosen location. Load
 * fills the location list for the asset's owner and builds a label saying how the asset was found.
 * OnConnect, bound as ConnectCommand, checks the asset and the location through the hose-string
 * service inside a background job. It then either adds the asset and opens the connection page
 * with the result, or shows an error and goes back. Both domain services are picked by the
 * session's connected-services setting.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.HoseStrings;
using PribeVio.TESSALink.Model.Locations;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class HoseSTSTimerConnectionListViewModel : DomainObject, IViewModel
    {
        public HoseSTSTimerConnectionListViewModel(IBackgroundProcessingService backgroundProcessingService, ICurrentSessionService currentSessionService, IDomainServiceProxy domainServiceProxy)
        {
            // Only the background service is null-checked; the other two dependencies are used
            // directly below.
            _backgroundProcessingService = backgroundProcessingService ?? throw new ArgumentNullException(nameof(backgroundProcessingService));

            _hoseStringDomainService = domainServiceProxy.GetServiceProxy<IHoseSTSTimerDomainService>(currentSessionService.GetUseConnectedServices());

            _locationDomainService = domainServiceProxy.GetServiceProxy<ILocationDomainService>(currentSessionService.GetUseConnectedServices());

            ConnectCommand = new RelayCommandAsync(OnConnect);
        }

        private readonly IBackgroundProcessingService _backgroundProcessingService;

        private readonly IHoseSTSTimerDomainService _hoseStringDomainService;

        private readonly ILocationDomainService _locationDomainService;

        private IAsset _asset;
        public IAsset Asset
        {
            get => _asset;
            set => SetProperty(ref _asset, value);
        }

        private string _assetIdentifier;
        public string AssetIdentifier
        {
            get => _assetIdentifier;
            set => SetProperty(ref _assetIdentifier, value);
        }

        public ICommand ConnectCommand { get; set; }

        public bool IsValid { get; set; }

        private ILocation[] _locations;
        public ILocation[] Locations
        {
            get => _locations;
            set => SetProperty(ref _locations, value);
        }

        private ILocation _selectedLocation;
        public ILocation SelectedLocation
        {
            get => _selectedLocation;
            set => SetProperty(ref _selectedLocation, value);
        }

        /// <summary>
        /// Expects the asset as the first argument and the search key as the second. If the first
        /// is not an Asset or the second is not a string, nothing is set.
        /// </summary>
        public async Task Load(params object[] values)
        {
            if (values != null && values.Any())
            {
                var value = values[0];
                if (value is Asset asset)
                {
                    value = values[1];
                    if (value is string searchedBy)
                    {
                        // Locations come from the asset's owner, minus any named exactly
                        // "Staging", and they are loaded before Asset is set.
                        Locations = (await _locationDomainService.GetAll(asset.OwnerId)).Where(x => x.Name != "Staging").ToArray();

                        Asset = asset;
                        // The label follows the search key: "barcode" gives "Barcode:   " followed
                        // by the barcode. An unknown key falls back to the number under a
                        // "Number:" label.
                        switch (searchedBy)
                        {
                            case "number":
                                AssetIdentifier = "Asset #:   " + asset.Number;
                                break;
                            case "chipId":
                                AssetIdentifier = "Chip Ids:   " + string.Join(", ", asset.ChipId);
                                break;
                            case "barcode":
                                AssetIdentifier = "Barcode:   " + asset.Barcode;
                                break;
                            default:
                                AssetIdentifier = "Number:   " + asset.Number;
                                break;
                        }
                    }
                }
            }
        }

        public async Task OnConnect()
        {

            // Without a chosen location the command does nothing and shows no message.
            if (SelectedLocation == null)
                return;
            
            // Both delegates share these locals. The second reads the flags and the hose string
            // that the first sets, so it relies on running after it.
            IHoseString hoseString = null;
            bool isAlreadyConnected = false;
			bool isStarted = false;


            await _backgroundProcessingService.Run(async () => {
                hoseString = await _hoseStringDomainService.GetByAssetId((Asset as Asset).TenantId, (Asset as Asset).Id);

                // A hose string found for the asset means the asset is already connected, and the
                // error names that string's location.
                isAlreadyConnected = hoseString != null;
                if (isAlreadyConnected)
                {
                    await App.AlertService.ShowError($"The hose is already connected to { hoseString.Location.Name }");
                }
                else
                {
                    hoseString = await _hoseStringDomainService.GetOrCreateByLocationId((Asset as Asset).TenantId, (SelectedLocation as Location).Id);
                    // A string that is running cannot take a new hose, so the asset is added only
                    // when the string is not Started.
                    if (hoseString.CurrentOperationStatus == HoseStringOperationStatus.Started)
                    {
                        await App.AlertService.ShowError("The connection must be stopped to connect a new hose.");
                        isStarted = true;
                    }
                    else
                    {
                        // The returned string replaces the local, so the connection page receives
                        // the updated string with the asset added.
                        hoseString = await _hoseStringDomainService.AddAssetsToHoseString((Asset as Asset).TenantId, (hoseString as DomainEntity).Id, new[] { (Asset as Asset).Id });
                    }
                }
            },

            async () => {
                // Either refusal returns to the previous page through the app-wide background
                // service rather than the injected one.
                if (isAlreadyConnected || isStarted)
                {
                    await App.BackgroundProcessingService.GoBack();
                    return;
                }
                    await _backgroundProcessingService.Navigate<HoseSTSTimerConnectionView>(hoseString);
            });

        }

    }
}
