/*
 * Implements ITagReader with the device camera for barcodes and a HID wedge service for tags, with
 * no real connection or power control. Connect and Disconnect only flip IsConnected, and
 * SetPowerLevel throws. ReadBarcode pushes a modal ZXing scanner page and returns a task that
 * either a scan result or the toolbar Close button completes. Those two paths share
 * _readBarcodeTaskCompletionSource, which each ReadBarcode call replaces. ReadTag awaits the HID
 * service and passes the first tag to the App's RaiseTagRead instead of returning it. Services are
 * resolved from the IServiceProvider once, in the constructor.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Mobile.HID;
using PribeVio.Ignite.Measurements;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.ViewModels;
using ObleMex.Rfid.AsciiProtocol;
using ZXing;
using Device = Xamarin.Forms.Device;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace PribeVio.TESSALink.Mobile.Readers
{
    public class WedgeReader : PribeVio.Ignite.BindableObject, ITagReader
    {
        private readonly IHIDReaderService _hidReaderService;
        private readonly IInstrumentation _instrumentation;
        private readonly INavigationService _navigationService;
        private readonly IServiceProvider _serviceProvider;
        private bool _isConnected;
        private bool _isReadyToConfigure;
        /// <summary>
        /// Each ReadBarcode call replaces this. The scan handler and OnClose complete whichever
        /// instance is current when they run.
        /// </summary>
        private TaskCompletionSource<string> _readBarcodeTaskCompletionSource;
        private TaskCompletionSource<string> _readTagTaskCompletionSource;
        private ObservableCollection<string> _tags = new ObservableCollection<string>();

        #region Constructors

        public WedgeReader(IServiceProvider serviceProvider)
        {
            // A null provider throws TESSALinkException carrying the parameter name.
            _serviceProvider = serviceProvider ?? throw new TESSALinkException(nameof(serviceProvider));
            _navigationService = (INavigationService) _serviceProvider.GetService(typeof(INavigationService));
            _hidReaderService = (IHIDReaderService)_serviceProvider.GetService(typeof(IHIDReaderService));
            _instrumentation = (IInstrumentation)_serviceProvider.GetService(typeof(IInstrumentation));

            Name = App.TranslationService.Translate("WedgeReader");
            Description = App.TranslationService.Translate("CameraAndWedgeReader");
            Image = "UnknownDevice.png";
            Model = Name;
            BarcodeType = "Camera";
            RFIDType = "HID";
            // ReadBarcode binds this command to the scanner page's Close toolbar item.
            CloseCommand = new RelayCommand(OnClose);
        }

        #endregion


        #region Properties

        public string BarcodeType { get; private set; }

        public int BatteryLevel { get; private set; }

        public RelayCommand CloseCommand { get; private set; }

        public int CurrentPower { get; set; }

        public string Description { get; private set; }

        public string Image { get; private set; }

        /// <summary>
        /// Always false, in line with SetPowerLevel throwing. The power properties are only stored
        /// values.
        /// </summary>
        public bool IsConfigurable => false;

        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }

        public bool IsReadyToConfigure
        {
            get => _isReadyToConfigure;
            set => SetProperty(ref _isReadyToConfigure, value);
        }

        public int MaximumPower { get; set; } = 100;

        public int MinimumPower { get; set; }

        public string Model { get; private set; }

        public string Name { get; private set; }

        public string RFIDType { get; private set; }

        public string SerialNumber { get; private set; }

        public ObservableCollection<string> Tags { get => _tags; set => SetProperty(ref _tags, value); }

        #endregion


        #region Methods

        public async Task<bool> Connect()
        {
            IsConnected = true;
            // There is no device handshake, so the result is always true.
            return await Task.FromResult(true);
        }

        public void Disconnect()
        {
            IsConnected = false;
        }

        public Task<string> ReadBarcode()
        {
            _readBarcodeTaskCompletionSource = new TaskCompletionSource<string>();

            // A new scanner page is built for every call.
            ZXingScannerPage scanPage = new ZXingScannerPage();
            scanPage.ToolbarItems.Add(new ToolbarItem { Command = CloseCommand, Text = App.TranslationService.Translate("Close") });
            scanPage.OnScanResult += (result) =>
            {
                // Scanning stops before the page is popped, so further results are not processed
                // while navigation is pending.
                scanPage.IsScanning = false;
                // The result is set only after GoBack completes, so a caller awaiting the task
                // resumes with the scanner page already closed.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _navigationService.GoBack();

                    _instrumentation.TrackEvent("Wedge Reader - Barcode Read", new Dictionary<string, string>
                    {
                        { "Tenant Id", App.CurrentUser.TenantId }
                    }, new Dictionary<string, double>
                    {
                        { "Barcode Count", 1 }
                    });

                    // TrySetResult, since closing with the toolbar button (OnClose) completes the
                    // returned task with null.
                    _readBarcodeTaskCompletionSource.TrySetResult(result.Text);
                });
            };
            // Modal navigation goes through the concrete ViewNavigationService. The task is
            // returned right away, before the page is shown.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ((ViewNavigationService)_navigationService).NavigateModalAsync(scanPage, null, null);
            });

            return _readBarcodeTaskCompletionSource.Task;
        }

        public async Task ReadTag()
        {
            string[] tags = await _hidReaderService.Read();
            // Null or empty reads raise and track nothing. For a read of three tags, Tag Count is
            // 3, but only the first tag is raised, as a one-element array.
            if (tags != null && tags.Any())
            {
                _instrumentation.TrackEvent("Wedge Reader - Tag Read", new Dictionary<string, string>
                {
                    { "Tenant Id", App.CurrentUser.TenantId }
                }, new Dictionary<string, double>
                {
                    { "Tag Count", tags.Length }
                });

                ((App)Application.Current).RaiseTagRead(new string[] { tags.FirstOrDefault() });
            }
        }

        public void SetPowerLevel(int powerLevel)
        {
            // This reader has no adjustable power, and IsConfigurable reports false.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Closing completes the pending barcode task with null. If a scan has already set a
        /// result, TrySetResult leaves it unchanged.
        /// </summary>
        private async void OnClose()
        {
            await _navigationService.GoBack();
            _readBarcodeTaskCompletionSource?.TrySetResult(null);
        }

        #endregion
    }
}
