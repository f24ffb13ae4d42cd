/*
 * Shows the list of an asset's forms, bound to an AssetFormListViewModel. When the page appears
 * with RefreshOnAppearing set, it clears the flag and reloads the view model through the
 * background processing service. Taps on rows are passed to the view model's item-actions command.
 * Going back or home first empties the main layout.
 */
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Mobile.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PribeVio.Ignite.ViewModels;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class AssetFormListView : ExtendedContentPage
    {
        public AssetFormListView(AssetFormListViewModel assetFormListViewModel, AssetFormListOptionsView assetFormListOptionsView)
        {
            InitializeComponent();

            BindingContext = assetFormListViewModel;

            GoBackCommand = new RelayCommandAsync(async () =>
            {
                // Emptied before leaving, as on the home route, so no form content stays on the
                // page.
                mainStackLayout.Children.Clear();
                await App.BackgroundProcessingService.GoBack();
            });

            Appearing += AssetFormListView_Appearing;
        }

        private void AssetFormListView_Appearing(object sender, EventArgs e)
        {
            if (RefreshOnAppearing)
            {
                if (BindingContext is AssetFormListViewModel viewModel)
                {
                    RefreshOnAppearing = false; //prevent it looping forever

                    // The reload is queued on the UI thread and wrapped in the background
                    // processing service. LoadView receives true for this on-appearing refresh.
                    Device.BeginInvokeOnMainThread(async () =>
                                                        await App.BackgroundProcessingService.Run(async () =>
                                                                                                        await viewModel.LoadView(true)));
                }
            }
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Only taps on a SelectableItem wrapping a list row reach the command; any other
            // tapped item is ignored.
            if (BindingContext is AssetFormListViewModel viewModel && e.Item is SelectableItem<AssetFormListItemViewModel> item)
            {
                viewModel.ShowItemActionsCommand.Execute(item);
            }
        }

        private async void NavigateHome(object sender, EventArgs e)
        {
            //we need to make sure there aren't any forms or anything on there
            if (Application.Current.MainPage is Shell)
            {
                mainStackLayout.Children.Clear();
                // Does nothing unless the main page is a Shell. Pops to the root without
                // animation.
                await (Application.Current.MainPage as Shell).Navigation.PopToRootAsync(false);
            }
        }

        private async void ShowMenu(object sender, EventArgs e)
        {
            // The options page receives this same view model instance, so it works on the list's
            // state.
            await App.NavigationService.NavigateModalAsync("AssetFormListOptionsView", BindingContext as AssetFormListViewModel);
        }

        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            if (sender is Cell viewcell)
            {
                // Asks the list to re-measure the tapped cell, so a row whose content changed size
                // is drawn at its new height.
                viewcell.ForceUpdateSize();
            }
        }
    }
}
