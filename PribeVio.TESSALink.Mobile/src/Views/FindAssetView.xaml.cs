/*
 * Asset search page whose code-behind binds a FindAssetViewModel and feeds barcode scans into the
 * search. While the page is showing, it listens to App.OnBarcodeRead, so each scan fills
 * SearchQuery and runs ConfirmCommand. It stops listening when the page disappears. The search box
 * takes focus after the page has appeared; Android attaches that handler in the constructor and
 * iOS attaches it on appearing.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using PribeVio.TESSALink.Mobile.Components;
using Syncfusion.Licensing;
using PribeVio.Ignite;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Services;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class FindAssetView : ExtendedContentPage
    {
        public FindAssetView(FindAssetViewModel findAssetViewModel)
        {
            InitializeComponent();
            BindingContext = findAssetViewModel;

            if (Device.RuntimePlatform == Device.Android)
            {
                this.Appeared += FindAssetView_Appeared;
            }
            this.Appearing += FindAssetView_Appearing;
            this.Disappearing += FindAssetView_Disappearing;
        }

        /// <summary>
        /// A scanned barcode is searched as if its text were typed and confirmed.
        /// </summary>
        private void App_OnBarcodeRead(string barcode)
        {
            if (BindingContext is FindAssetViewModel viewModel)
            {
                viewModel.SearchQuery = barcode;
                viewModel.ConfirmCommand.Execute(null);
            }
        }

        private void FindAssetView_Appeared(object sender, EventArgs e)
        {
            searchTextbox.Focus();
        }

        private void FindAssetView_Disappearing(object sender, EventArgs e)
        {
            // App.OnBarcodeRead is a static event, so without this a hidden page would keep
            // receiving scans and stay referenced.
            App.OnBarcodeRead -= App_OnBarcodeRead;
        }

        private void FindAssetView_Appearing(object sender, EventArgs e)
        {
            // Only the visible screen handles barcode reads.
            App.OnBarcodeRead += App_OnBarcodeRead;
            if (Device.RuntimePlatform == Device.iOS)
            {
                this.Appeared += FindAssetView_Appeared;
            }
        }

        /// <summary>
        /// Pops to the root page without animation, but only when the main page is a Shell.
        /// </summary>
        private async void NavigateHome(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                await shell.Navigation.PopToRootAsync(false);
            }
        }

        /// <summary>
        /// Opens the Shell flyout menu when the main page is a Shell.
        /// </summary>
        private void ShowMenu(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                shell.FlyoutIsPresented = true;
            }
        }
    }
}
