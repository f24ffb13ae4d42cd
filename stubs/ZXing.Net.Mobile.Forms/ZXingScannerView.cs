// Stands in for ZXing.Net.Mobile.Forms.ZXingScannerView of the ZXing.Net.Mobile.Forms package.
using System;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// The camera preview that decodes barcodes. The camera is the device's: it hands each frame
    /// to <see cref="ProcessFrame"/>, which decodes it with ZXing and reports a barcode found while
    /// scanning and analysing are on.
    /// </summary>
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        public static readonly BindableProperty IsTorchOnProperty =
            BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false);

        private readonly object _decodeLock = new object();

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; set; } = MobileBarcodeScanningOptions.Default;

        public bool IsScanning
        {
            get { return (bool)GetValue(IsScanningProperty); }
            set { SetValue(IsScanningProperty, value); }
        }

        public bool IsAnalyzing
        {
            get { return (bool)GetValue(IsAnalyzingProperty); }
            set { SetValue(IsAnalyzingProperty, value); }
        }

        public bool IsTorchOn
        {
            get { return (bool)GetValue(IsTorchOnProperty); }
            set { SetValue(IsTorchOnProperty, value); }
        }

        public void ToggleTorch()
        {
            IsTorchOn = !IsTorchOn;
        }

        /// <summary>
        /// One camera frame, as raw pixels. Returns the decoded result, or null when the camera is
        /// off or the frame holds no barcode of the wanted formats.
        /// </summary>
        public Result ProcessFrame(byte[] pixels, int width, int height, RGBLuminanceSource.BitmapFormat format)
        {
            if (pixels == null)
                throw new ArgumentNullException(nameof(pixels));
            return ProcessFrame(new RGBLuminanceSource(pixels, width, height, format));
        }

        /// <summary>
        /// One camera frame, as luminance. Frames are decoded one at a time, as the camera
        /// delivers them.
        /// </summary>
        public Result ProcessFrame(LuminanceSource frame)
        {
            if (frame == null)
                throw new ArgumentNullException(nameof(frame));

            Result result;
            lock (_decodeLock)
            {
                if (!IsScanning || !IsAnalyzing)
                    return null;
                result = (Options ?? MobileBarcodeScanningOptions.Default).BuildBarcodeReader().Decode(frame);
            }

            if (result != null)
                OnScanResult?.Invoke(result);
            return result;
        }
    }
}
