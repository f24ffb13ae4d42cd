/*
 * A Xamarin.Forms page that binds the view model it is given and reloads it on appearing when a
 * refresh flag is set. It also has handlers that send the root Shell back to its first page or
 * open its flyout.
 */
using PribeVio.TESSALink.Mobile.Components;
using System;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class AssetFormRegistryView : ExtendedContentPage
    {
        public AssetFormRegistryView(AssetFormRegistryViewModel assetFormRegistryViewModel)
        {
            InitializeComponent();
            BindingContext = assetFormRegistryViewModel;

            Appearing += AssetFormListView_Appearing;
        }

        private void AssetFormListView_Appearing(object sender, EventArgs e)
        {
            if (RefreshOnAppearing)
            {
                if (BindingContext is AssetFormListViewModel viewModel)
                {
                    // The flag is cleared before the load is queued, so later Appearing events
                    // skip the reload until the flag is set again.
                    RefreshOnAppearing = false;
                    Device.BeginInvokeOnMainThread(async () => await App.BackgroundProcessingService.Run(async () => await viewModel.LoadView(true)));
                }
            }
        }

        private async void NavigateHome(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell rootShell)
            {
                // Passing false pops without animation; if the main page is not a Shell, nothing
                // happens.
                await rootShell.Navigation.PopToRootAsync(false);
            }
        }

        private void ShowMenu(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                shell.FlyoutIsPresented = true;
            }
        }
    }
}
