/*
 * Connects an ICreateMultipleViewModel, taken from the page's BindingContext, to the app-wide tag
 * reader, but only while the page is visible. Subscriptions are made in Appearing and removed in
 * Disappearing. An explicit barcode scan awaits the reader and writes any non-empty result into
 * SelectedAsset.Barcode. A chip scan only starts the reader. Tag values reach the view model
 * through App.OnTagRead and AddTag, and unsolicited barcodes arrive through App.OnBarcodeRead.
 */
using PribeVio.TESSALink.ViewModels.Assets.Modals.CreateMultiple;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateMultipleView : ContentPage
    {
        /// <summary>
        /// Captured on each Appearing, and every handler below reads it, so they all depend on
        /// Appearing having run first.
        /// </summary>
        private ICreateMultipleViewModel _createMultipleViewModel;
        public CreateMultipleView()
        {
            InitializeComponent();
            Appearing += CreateMultipleView_Appearing;
            Disappearing += CreateMultipleView_Disappearing;
        }

        private void CreateMultipleView_Appearing(object sender, EventArgs e)
        {
            // Re-read on every appearance so a replaced binding context is picked up. A context of
            // any other type makes the cast throw.
            _createMultipleViewModel = (ICreateMultipleViewModel)BindingContext;
            _createMultipleViewModel.ScanBarcode += CreateMultipleViewModel_ScanBarcode;
            _createMultipleViewModel.ScanChip += CreateMultipleViewModel_ScanChip;
            App.OnBarcodeRead += TagReader_OnBarcodeRead;
            App.OnTagRead += TagReader_OnTagRead;
        }

        /// <summary>
        /// Detaches the same four handlers. App's events are static, so without this they would
        /// keep this page reachable and keep writing into its view model after it is hidden.
        /// </summary>
        private void CreateMultipleView_Disappearing(object sender, EventArgs e)
        {
            _createMultipleViewModel.ScanBarcode -= CreateMultipleViewModel_ScanBarcode;
            _createMultipleViewModel.ScanChip -= CreateMultipleViewModel_ScanChip;
            App.OnBarcodeRead -= TagReader_OnBarcodeRead;
            App.OnTagRead -= TagReader_OnTagRead;
        }
        private void TagReader_OnBarcodeRead(string barcode)
        {
            // Reads pushed by the reader overwrite the barcode directly, without the empty check
            // used by the explicit scan below.
            _createMultipleViewModel.SelectedAsset.Barcode = barcode;
        }

        private void TagReader_OnTagRead(params string[] tag)
        {
            // Every value from one read event goes to the view model in a single AddTag call.
            _createMultipleViewModel.AddTag(tag);
        }

        private async void CreateMultipleViewModel_ScanBarcode()
        {
            var barcode = await App.TagReader.ReadBarcode();
            // A null or empty result leaves the current barcode unchanged.
            if (!string.IsNullOrEmpty(barcode))
            {
                _createMultipleViewModel.SelectedAsset.Barcode = barcode;
            }
        }

        private async void CreateMultipleViewModel_ScanChip()
        {
            // Whatever ReadTag returns is discarded; this page receives tag values only through
            // App.OnTagRead.
            await App.TagReader.ReadTag();
        }
    }
}
