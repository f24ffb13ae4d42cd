/*
 * Turns a typed number, a barcode or a set of RFID tag reads into navigation to a hose connection
 * screen. Each input path ends in SearchAndRedirect, which gets the values and the asset property
 * to match on. That method runs the asset search for the current user's tenant inside the
 * background service and, for a single match, looks up the string the hose belongs to. Its
 * completion step then opens that string, or checks staging location and status before opening the
 * list for starting a new string. Two locals carry the match from the background step to the
 * completion step.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using PribeVio.Ignite;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.HoseStrings;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.ViewModels;
using Xamarin.Forms;
using Asset = PribeVio.TESSALink.Model.Assets.Asset;

namespace PribeVio.TESSALink.Mobile.Views
{
    /// <summary>
    /// View model for finding a hose by RFID tag, barcode or number and opening its connection
    /// string.
    /// </summary>
    public class HoseSTSTimerSearchViewModel : DomainObject, IViewModel
    {
        private readonly IAssetDomainService _assetDomainService;
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private readonly ICurrentUser _currentUser;
        private readonly IHoseSTSTimerDomainService _hoseStringDomainService;

        private AssetSearchCriteria _assetSearchCriteria = new AssetSearchCriteria();

        public HoseSTSTimerSearchViewModel(
            IBackgroundProcessingService backgroundProcessingService, 
            ICurrentSessionService currentSessionService,
            ICurrentUser currentUser,
            IDomainServiceProxy domainServiceProxy)
        {
            // Both domain proxies are created with the same connected-services flag taken from the
            // session.
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(currentSessionService.GetUseConnectedServices());
            _backgroundProcessingService =
                backgroundProcessingService ?? throw new ArgumentNullException(nameof(backgroundProcessingService));
            _currentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
            _hoseStringDomainService =
                domainServiceProxy.GetServiceProxy<IHoseSTSTimerDomainService>(
                    currentSessionService.GetUseConnectedServices());

            // Manual entry takes the typed text as the command parameter, while the barcode and
            // RFID commands read from App.TagReader.
            ManualEntryCommand = new RelayCommand<string>(OnManualEntry);
            ScanBarcodeCommand = new RelayCommandAsync(OnScanBarcode);
            ScanRfidCommand = new RelayCommandAsync(OnScanRfid);
        }

        public AssetSearchCriteria AssetSearchCriteria
        {
            get => _assetSearchCriteria;
            set => SetProperty(ref _assetSearchCriteria, value);
        }

        public bool IsValid { get; set; }

        public ICommand ManualEntryCommand { get; set; }

        public ICommand ScanBarcodeCommand { get; set; }

        public ICommand ScanRfidCommand { get; set; }

        /// <summary>
        /// Ignores any values passed in, so opening this screen does not depend on navigation
        /// arguments.
        /// </summary>
        public async Task Load(params object[] values)
        {
        }

        /// <summary>
        /// Reader events can come from another thread, so the search runs on the main thread.
        /// </summary>
        public async void OnBarcodeRead(string barcode)
        {
            // BeginInvokeOnMainThread only queues the work, so OnBarcodeRead returns before the
            // search has finished.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (string.IsNullOrEmpty(barcode))
                {
                    return;
                }

                // The field name is used as the asset property in the search criteria.
                await SearchAndRedirect(new[] {barcode}, "barcode");
            });
        }

        public async void OnManualEntry(string number)
        {
            // Blank input is dropped without a message.
            if (string.IsNullOrEmpty(number))
            {
                return;
            }
            
            await SearchAndRedirect(new[] {number}, "number");
        }

        /// <summary>
        /// Every tag read in one scan is searched together; any one of them may match.
        /// </summary>
        public async void OnTagRead(string[] rfids)
        {
            // A scan that returns no tags does nothing.
            if (rfids == null || !rfids.Any())
            {
                return;
            }
            
            await SearchAndRedirect(rfids, "chipId");
        }

        private async Task OnScanBarcode()
        {
            // A null or empty result from the camera read ends the command without a search or
            // alert.
            var barcode = await App.TagReader.ReadBarcode();
            if (string.IsNullOrEmpty(barcode))
            {
                return;
            }

            await SearchAndRedirect(new[] {barcode}, "barcode");
        }

        /// <summary>
        /// The tag result arrives through App.OnTagRead, not through this call.
        /// </summary>
        private async Task OnScanRfid()
        {
            await App.TagReader.ReadTag();
        }

        /// <summary>
        /// Needs exactly one matching asset. A hose already in a string opens that string;
        /// otherwise it may start a new string only if it sits in the staging location and is out
        /// of service.
        /// </summary>
        private async Task SearchAndRedirect(string[] value, string field)
        {
            // Guards the public entry points and any direct call; no criteria is built for empty
            // input.
            if (value == null || !value.Any() || string.IsNullOrEmpty(field))
            {
                return;
            }

            // Both stay null unless exactly one asset matched, which is what the completion step
            // tests.
            IHoseString currentHoseString = null;
            Asset currentAsset = null;

            await _backgroundProcessingService.Run(async () =>
            {
                var searchCriteria = SearchCriteria<Asset>.CreateNew();
                // Only the RFID path passes the field name "chipId"; every other field name uses
                // an equality match.
                if (field == "chipId")
                {
                    searchCriteria.AddItem("chipId", SearchCriteriaOperation.In, value);
                    // Excludes assets without chip ids.
                    searchCriteria.AddItem("chipId", SearchCriteriaOperation.IsNotNull);
                }
                else
                {
                    // Barcode and number searches use only the first value.
                    searchCriteria.AddItem(field, SearchCriteriaOperation.Equal, value.First());
                }

                // The search is scoped to the signed-in user's tenant.
                var assets = await _assetDomainService.Search(_currentUser.TenantId, searchCriteria, true);

                if (assets != null && assets.Length == 1)
                {
                    // The cast assumes the service returns concrete Asset instances.
                    currentAsset = (Asset) assets.First();
                    // A null result means the hose is not yet part of any connection string.
                    currentHoseString =
                        await _hoseStringDomainService.GetByAssetId(currentAsset.TenantId, currentAsset.Id);
                }
                else if (assets.Length == 0)
                {
                    // Zero matches leaves currentAsset null, so nothing navigates after the alert.
                    await App.AlertService.ShowMessage("Warning", "Asset not found.");
                }
                else
                {
                    // Several matches, for example two hoses among the tags read in one RFID scan,
                    // also leave currentAsset null.
                    await App.AlertService.ShowMessage("Information",
                        "More than one asset was found that matches the search criteria. Please try again.");
                }
            }, async () =>
            {
                // Navigation runs after the background work, only when exactly one asset was
                // found.
                if (currentAsset != null)
                {
                    if (currentHoseString == null)
                    {
                        // The staging location comes from the server for the user's tenant on each
                        // search that finds a hose not yet in a string.
                        var stagingLocation = await _hoseStringDomainService.GetOrCreateStagingConnection(_currentUser.TenantId);
                        // Both conditions must hold: a hose in staging but in service is refused,
                        // as is an out-of-service hose at any other location.
                        if (currentAsset.LocationId != (stagingLocation as Location).Id 
                            || currentAsset.CurrentStatus != AssetStatusType.OutOfService)
                        {
                            await App.AlertService.ShowMessage("Warning",
                                "The asset cannot be added to a Connection String. It must be in staging and out of service.");
                            
                                // Returning here skips navigation, so the user stays on the search
                                // screen.
                                return;
                        }
                        
                        // Passes the hose and the field it was found by to the list screen for a
                        // new string.
                        await _backgroundProcessingService.Navigate<HoseSTSTimerConnectionListView>(currentAsset, field); 
                    }
                    else
                    {
                        // A hose already in a string opens that string directly, without the
                        // staging or status check.
                        await _backgroundProcessingService.Navigate<HoseSTSTimerConnectionView>(currentHoseString);
                    }
                }
            });
        }
    }
}
