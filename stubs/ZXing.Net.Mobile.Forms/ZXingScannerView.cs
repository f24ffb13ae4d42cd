// Stands in for ZXing.Net.Mobile.Forms.ZXingScannerView of the ZXing.Net.Mobile.Forms package.
using System;
using System.Linq;
using Xamarin.Forms;
using ZXing.Common;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// The camera preview that decodes barcodes. Each camera frame goes to
    /// <see cref="ProcessFrame(LuminanceSource)"/>, which decodes it with ZXing and reports a
    /// barcode found while scanning and analysing are on. The console device's camera sees the
    /// barcodes the user holds up (<see cref="ConsoleDevice.DeviceInput.BarcodeScanned"/>): while
    /// scanning, each is printed as a barcode of a wanted format (QR code when any will do) and that
    /// picture is the frame decoded.
    /// </summary>
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false,
                propertyChanged: (b, o, n) => ((ZXingScannerView)b).OnIsScanningChanged((bool)n));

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

        private void OnIsScanningChanged(bool isScanning)
        {
            ConsoleDevice.DeviceInput.BarcodeScanned -= OnBarcodeHeldUp;
            if (isScanning)
                ConsoleDevice.DeviceInput.BarcodeScanned += OnBarcodeHeldUp;
        }

        private void OnBarcodeHeldUp(string text)
        {
            var formats = (Options ?? MobileBarcodeScanningOptions.Default).PossibleFormats;
            var format = formats != null && formats.Count > 0 ? formats.First() : BarcodeFormat.QR_CODE;
            var oneDimensional = (format & BarcodeFormat.All_1D) != 0;
            ZXing.Rendering.PixelData picture;
            try
            {
                var options = new EncodingOptions { Width = oneDimensional ? 600 : 300, Height = oneDimensional ? 200 : 300, Margin = 10 };
                if (!oneDimensional)
                    options.Hints[EncodeHintType.CHARACTER_SET] = "UTF-8";
                var writer = new BarcodeWriterPixelData { Format = format, Options = options };
                picture = writer.Write(text);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException || ex is NotSupportedException || ex is WriterException)
            {
                // The text cannot be a barcode of that format, so the camera sees nothing it can read.
                return;
            }

            ProcessFrame(picture.Pixels, picture.Width, picture.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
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
