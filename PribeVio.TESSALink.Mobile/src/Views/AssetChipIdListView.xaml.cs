/*
 * Code-behind for the chip id list page. It binds the view model, exposes its GoBackCommand, and
 * routes App.OnTagRead to the view model's OnTagRead only while the page is on screen, subscribing
 * on Appearing and unsubscribing on Disappearing.
 */
namespace PribeVio.TESSALink.Mobile.Views
{
    using PribeVio.TESSALink.Mobile.Components;
    using System;
    using Xamarin.Forms;

    public partial class AssetChipIdListView : ExtendedContentPage
    {
        public AssetChipIdListView(AssetChipIdListViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
            GoBackCommand = viewModel.GoBackCommand;
            Appearing += AssetChipIdListView_Appearing;
            Disappearing += AssetChipIdListView_Disappearing;
        }

        private void AssetChipIdListView_Appearing(object sender, EventArgs e)
        {
            App.OnTagRead += (BindingContext as AssetChipIdListViewModel).OnTagRead;
        }

        private void AssetChipIdListView_Disappearing(object sender, EventArgs e)
        {
            // The handler is looked up from BindingContext again, so BindingContext must still be
            // the same view model instance for this removal to match the earlier subscription.
            App.OnTagRead -= (BindingContext as AssetChipIdListViewModel).OnTagRead;
        }

        private async void NavigateHome(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell mainPage)
            {
                await mainPage.Navigation.PopToRootAsync(false);
            }
        }

        private void ShowMenu(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell mainPage)
            {
                mainPage.FlyoutIsPresented = true;
            }
        }
    }
}
