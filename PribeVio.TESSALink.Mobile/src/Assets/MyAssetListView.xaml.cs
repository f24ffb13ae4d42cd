/*
 * Drives the asset list page. On each appearance it takes an IMyAssetListViewModel from
 * BindingContext, subscribes to its refresh, scan and removal events, and loads it. It also
 * listens to App's barcode and tag read events, passing reads to SearchByBarcode and SearchByTag.
 * The isScanning flag links ScanChip to Disappearing: while a chip read is pending, the App read
 * handlers stay attached even if the page disappears, so the result still reaches SearchByTag.
 * Manufacturer and tag filter popups write into ManufacturerFilter and TagsFilter through lookup
 * view models.
 */
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.Mobile.Popups;
using PribeVio.TESSALink.ViewModels.Assets;
using PribeVio.TESSALink.ViewModels.Assets.MyAssetList;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Assets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyAssetListView : RootContentPage
    {
        private IMyAssetListViewModel _myAssetListViewModel;
        /// <summary>
        /// True from a chip scan request until a tag read arrives or the page disappears. While it
        /// is true, Disappearing leaves the App read handlers subscribed.
        /// </summary>
        private bool isScanning = false;

        public MyAssetListView()
        {
            InitializeComponent();
            Appearing += MyAssetListView_Appearing;
            Disappearing += MyAssetListView_Disappearing;
        }

        private void MyAssetListView_Appearing(object sender, EventArgs e)
        {
            // Reset on appearance so a flag left over from an earlier scan cannot keep handlers
            // attached through a later disappearance.
            isScanning = false;
            _myAssetListViewModel = (IMyAssetListViewModel)BindingContext;
            _myAssetListViewModel.RefreshRequested += ViewModel_RefreshRequested;
            _myAssetListViewModel.ScanBarcode += MyAssetListViewModel_ScanBarcode;
            _myAssetListViewModel.ScanChip += MyAssetListViewModel_ScanChip;
            _myAssetListViewModel.Load();
            // Resets the list's swipe state whenever the view model reports a removal.
            _myAssetListViewModel.RemoveAssetFromMyList += (item) => {
                listView.ResetSwipe(false);
            };
            // Removing before adding keeps exactly one subscription of each handler. If a pending
            // chip scan left them attached through Disappearing, adding them again would make each
            // read run its search twice.
            App.OnBarcodeRead -= TagReader_OnBarcodeRead;
            App.OnTagRead -= TagReader_OnTagRead;
            App.OnBarcodeRead += TagReader_OnBarcodeRead;
            App.OnTagRead += TagReader_OnTagRead;

        }

        private void MyAssetListView_Disappearing(object sender, EventArgs e)
        {
            _myAssetListViewModel.RefreshRequested -= ViewModel_RefreshRequested;
            _myAssetListViewModel.ScanBarcode -= MyAssetListViewModel_ScanBarcode;
            _myAssetListViewModel.ScanChip -= MyAssetListViewModel_ScanChip;
            // Skipped while a chip scan is pending so the tag result can still reach this page.
            // The view model's own events are detached either way.
            if (!isScanning)
            {
                App.OnBarcodeRead -= TagReader_OnBarcodeRead;
                App.OnTagRead -= TagReader_OnTagRead;
            }
            // Cleared after the check, so a pending scan spares the handlers for one disappearance
            // only.
            isScanning = false;
        }

        private async void MyAssetListViewModel_ScanBarcode()
        {
            var barcode = await App.TagReader.ReadBarcode();
            // A null or empty read starts no search.
            if (!string.IsNullOrEmpty(barcode))
            {
                _myAssetListViewModel.SearchByBarcode(barcode);
            }
        }

        private async void MyAssetListViewModel_ScanChip()
        {
            // Set before the read starts, so a Disappearing raised while the reader is active
            // finds it true.
            isScanning = true;
            await App.TagReader.ReadTag();
        }

        private async void ShowAssetScheduleDueStatusPopup(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new AssetScheduleDueStatusSearchPopup { BindingContext = BindingContext }, true);
        }

        private async void ShowManufacturerPopup(object sender, EventArgs e)
        {
            var manufacturerLookup = new LookupViewModel
            {
                CallingPageBindingContext = BindingContext as ViewModel,
                ValueProperty = nameof(MyAssetListViewModel.ManufacturerFilter),
                ListDataProperty = nameof(MyAssetListViewModel.Manufacturers)
            };
            manufacturerLookup.Load();
            await Navigation.PushPopupAsync(new ManufacturerPopup { BindingContext = manufacturerLookup }, true);
        }

        private async void ShowStatusPopup(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new AssetEditStatusPopup { BindingContext = BindingContext }, true);
        }

        private async void ShowTagsPopup(object sender, EventArgs e)
        {
            var vm = new TagLookupViewModel
            {
                CallingPageBindingContext = BindingContext as ViewModel,
                ValueProperty = nameof(MyAssetListViewModel.TagsFilter),
                ListDataProperty = nameof(MyAssetListViewModel.Tags)
            };
            vm.Load();
            await Navigation.PushPopupAsync(new TagsPopup { BindingContext = vm }, true);
        }

        private void TagReader_OnBarcodeRead(string barcode)
        {
            _myAssetListViewModel.SearchByBarcode(barcode);
        }

        private void TagReader_OnTagRead(params string[] tag)
        {
            // A completed tag read ends the pending scan, so the next Disappearing detaches the
            // handlers normally.
            isScanning = false;
            _myAssetListViewModel.SearchByTag(tag);
        }

        void ViewModel_RefreshRequested()
        {
            // Runs Refresh on the main thread regardless of which thread raised RefreshRequested.
            Device.BeginInvokeOnMainThread(async () =>
            {
                _myAssetListViewModel.Refresh();
                return;
            });
        }
    }
}
