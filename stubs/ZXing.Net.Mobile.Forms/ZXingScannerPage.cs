// Stands in for ZXing.Net.Mobile.Forms.ZXingScannerPage of the ZXing.Net.Mobile.Forms package.
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// A page with the camera preview and an overlay. Scanning starts when the page appears and
    /// stops when it goes away; each barcode the camera sees while scanning raises
    /// <see cref="OnScanResult"/>.
    /// </summary>
    public class ZXingScannerPage : ContentPage
    {
        private readonly ZXingScannerView _scannerView;

        public event ZXingScannerView.ScanResultDelegate OnScanResult;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            _scannerView = new ZXingScannerView
            {
                Options = options ?? MobileBarcodeScanningOptions.Default,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            _scannerView.OnScanResult += result => OnScanResult?.Invoke(result);

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            grid.Children.Add(_scannerView);
            grid.Children.Add(customOverlay ?? new ZXingDefaultOverlay());
            Content = grid;
        }

        public bool IsScanning
        {
            get { return _scannerView.IsScanning; }
            set { _scannerView.IsScanning = value; }
        }

        public void ToggleTorch()
        {
            _scannerView.ToggleTorch();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _scannerView.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            _scannerView.IsScanning = false;
            base.OnDisappearing();
        }
    }
}
