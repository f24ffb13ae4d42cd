/*
 * Shows a ZXing scanner page over the app's main page and turns its events into one awaitable
 * string. Read builds the scan options and overlay from the stored options, wires the scan and
 * close paths, then pushes the page on the main thread. Each path pops the page the same way it
 * was pushed, modal or not, before completing the task. The completion source field is the state
 * shared by Read and the close handler.
 */
using PribeVio.Ignite.Mobile.Barcode;
using PribeVio.Ignite.ViewModels;

using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;

using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace PribeVio.Ignite.Mobile.Barcode
{
    public class BarcodeReaderService : IBarcodeReaderService
    {
        #region Private Fields

        private readonly BarcodeReaderOptions _barcodeReaderOptions;
        private readonly RelayCommand _closeRelayCommand;
        private TaskCompletionSource<string> _barcodeReaderTaskCompletionSource;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// With no options given, the defaults set a dark gray bar with white text, a "Close"
        /// button and a title, while the flash button stays hidden and modal display stays on.
        /// </summary>
        public BarcodeReaderService(BarcodeReaderOptions barcodeReaderOptions = null)
        {
            if (barcodeReaderOptions == null)
            {
                _barcodeReaderOptions = new BarcodeReaderOptions()
                {
                    BarBackgroundColor = Color.DarkGray,
                    BarTextColor = Color.White,
                    DismissButtonText = "Close",
                    Title = "Read Barcode"
                };
            }
            else
            {
                _barcodeReaderOptions = barcodeReaderOptions;
            }

            // This one command is reused by the close button of every page that Read builds.
            _closeRelayCommand = new RelayCommand(CloseRelayCommandHandler);
        }

        #endregion Public Constructors

        #region Public Methods

        public async Task<string> Read()
        {
            // Each call makes a new source, and the close handler completes whichever source is
            // current when it runs.
            _barcodeReaderTaskCompletionSource = new TaskCompletionSource<string>();

            MobileBarcodeScanningOptions opts = new MobileBarcodeScanningOptions();
            if (_barcodeReaderOptions.BarcodeType.HasValue)
            {
                // This limits decoding to the one chosen format. When no format is set,
                // PossibleFormats is left as constructed.
                opts.PossibleFormats = new List<BarcodeFormat>() { _barcodeReaderOptions.BarcodeType.Value };
            }

            ZXingDefaultOverlay overlay = new ZXingDefaultOverlay
            {
                ShowFlashButton = _barcodeReaderOptions.ShowFlashButton
            };

            ZXingScannerPage barcodeScanPage = new ZXingScannerPage(opts, overlay)
            {
                Title = _barcodeReaderOptions.Title
            };

            overlay.FlashButtonClicked += delegate
            {
                barcodeScanPage.ToggleTorch();
            };

            // A null or empty text means no close button, so only a scan can complete the returned
            // task.
            if (!string.IsNullOrEmpty(_barcodeReaderOptions.DismissButtonText))
            {
                ToolbarItem closeButton = new ToolbarItem
                {
                    Command = _closeRelayCommand,
                    Text = _barcodeReaderOptions.DismissButtonText
                };
                barcodeScanPage.ToolbarItems.Add(closeButton);
            }

            barcodeScanPage.OnScanResult += (scanResult) =>
            {
                // Scanning is turned off before the pop is queued, so the page stops reading
                // frames.
                barcodeScanPage.IsScanning = false;
                // Navigation runs on the main thread, and the result is set only after the page
                // has been popped.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (_barcodeReaderOptions.ShowAsModalPage)
                    {
                        await Application.Current.MainPage.Navigation.PopModalAsync(true);
                    }
                    else
                    {
                        await Application.Current.MainPage.Navigation.PopAsync(true);
                    }

                    _barcodeReaderTaskCompletionSource.SetResult(scanResult.Text);
                });
            };

            // Read does not await this push, so it reaches the final await at once. The modal path
            // wraps the page in a NavigationPage so the bar colors and the toolbar button have a
            // bar to appear in.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (_barcodeReaderOptions.ShowAsModalPage)
                {
                    NavigationPage barcodeScanNavigationPage = new NavigationPage(barcodeScanPage)
                    {
                        BarBackgroundColor = _barcodeReaderOptions.BarBackgroundColor,
                        BarTextColor = _barcodeReaderOptions.BarTextColor
                    };
                    await Application.Current.MainPage.Navigation.PushModalAsync(barcodeScanNavigationPage, true);
                }
                else
                {
                    await Application.Current.MainPage.Navigation.PushAsync(barcodeScanPage, true);
                }
            });

            // Completes on a scan, or with null when closed via the button.
            return await _barcodeReaderTaskCompletionSource.Task;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Pops the page using the same modal flag that Read used to push it, then completes the
        /// pending read with null.
        /// </summary>
        private async void CloseRelayCommandHandler()
        {
            if (_barcodeReaderOptions.ShowAsModalPage)
            {
                await Application.Current.MainPage.Navigation.PopModalAsync(true);
            }
            else
            {
                await Application.Current.MainPage.Navigation.PopAsync(true);
            }

            // TrySetResult does nothing if the task already has a result.
            _barcodeReaderTaskCompletionSource?.TrySetResult(null);
        }

        #endregion Private Methods
    }
}
