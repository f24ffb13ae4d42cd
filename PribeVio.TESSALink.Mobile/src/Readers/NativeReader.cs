/*
 * Presents the phone's own camera and NFC as an ITagReader that needs no connection or power
 * settings. Connect and Disconnect only change IsConnected. Barcode reads go to the barcode
 * service resolved from the app's service provider, and NFC reads are forwarded to the app-wide
 * tag event. The power members exist to meet the interface and play no part in reading.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Mobile.Barcode;
using PribeVio.Ignite.Mobile;
using PribeVio.Ignite.Mobile.NFC;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Mobile;
using PribeVio.TESSALink.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Readers
{
    public class NativeReader : PribeVio.Ignite.BindableObject, ITagReader
    {
        private readonly IBarcodeReaderService _barcodeReaderService;
        private readonly PribeVio.Ignite.ViewModels.INavigationService _navigationService;
        private readonly INfcReaderService _nfcReaderService;
        private bool _isConnected;
        private bool _isReadyToConfigure;
        private ObservableCollection<string> _tags = new ObservableCollection<string>();
        
        public int MaximumPower { get; set; } = 100;

        public NativeReader(INfcReaderService nfcReaderService, PribeVio.Ignite.ViewModels.INavigationService navigationService)
        {
            // Resolved from the app's container rather than passed in; GetRequiredService throws
            // if no implementation is registered.
            _barcodeReaderService = App.ServiceProvider.GetRequiredService<IBarcodeReaderService>();
            _nfcReaderService = nfcReaderService ?? throw new TESSALinkException(nameof(nfcReaderService));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));

            // The platform name is what ReadersView compares when matching this reader against
            // App.TagReader.
            Name = Device.RuntimePlatform;
            Description = App.TranslationService.Translate("CameraAndNFC");
            // Any platform other than Android gets the iOS logo.
            Image = Device.RuntimePlatform == "Android" ? "AndroidLogo.png" : "IOSLogo.png";
            Model = DeviceInfo.Model;
            BarcodeType = "Camera";
            RFIDType = "NFC";

            CloseCommand = new RelayCommand(OnClose);
        }

        public string BarcodeType { get; private set; }
        public int BatteryLevel { get; private set; }
        public RelayCommand CloseCommand { get; private set; }
        public int CurrentPower { get; set; }
        public string Description { get; private set; }
        public string Image { get; private set; }
        public bool IsConfigurable => false;

        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                SetProperty(ref _isConnected, value); 
                // IsConfigurable is false, so IsReadyToConfigure stays false whatever the
                // connection state.
                IsReadyToConfigure = IsConfigurable && _isConnected;
            }
            
        }

        public bool IsReadyToConfigure { get => _isReadyToConfigure; 
            set => SetProperty(ref _isReadyToConfigure, value); 
        }
        public int MinimumPower { get; set; }
        public string Model { get;  private set; }
        public string Name { get; private set; }
        public string RFIDType { get; private set; }
        public string SerialNumber { get; private set; }
        public ObservableCollection<string> Tags
        {
            get => _tags; set => SetProperty(ref _tags, value);
        }





        /// <summary>
        /// Always succeeds, since there is no device to open.
        /// </summary>
        public async Task<bool> Connect()
        {
            IsConnected = true;
            return await Task.FromResult(true);
        }

        public void Disconnect()
        {
            IsConnected = false;
        }

        public async Task<string> ReadBarcode()
        {
            return await _barcodeReaderService.Read();
        }

        public async Task ReadTag()
        {

            // Only the first tag of a non-empty result is raised, wrapped in a one-element array
            // for RaiseTagRead; a null or empty result raises nothing.
            var tags = await _nfcReaderService.Read();

                if(tags != null && tags.Any())
                {
                    ((App)Application.Current).RaiseTagRead(new[] { tags.First() });
                }
            
        }

        /// <summary>
        /// Power is not adjustable for this reader, so the call has no effect.
        /// </summary>
        public void SetPowerLevel(int powerLevel)
        {

        }


        /// <summary>
        /// Runs when CloseCommand executes and navigates back to the previous page.
        /// </summary>
        private async void OnClose()
        {
            await _navigationService.GoBack();
        }
        
    }
}
