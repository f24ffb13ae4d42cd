/*
 * Runs the asset list page bound to an AssetListViewModel. The view model can make the list
 * control redraw through its refresh callback. Each time the page appears, it removes the item
 * whose id is in IdToBeRefreshed and, if RefreshOnAppearing is set, reloads the list once. Taps go
 * to the view model's item-actions command, and the menu opens an options page sharing the same
 * list view model.
 */
using System;
using System.Linq;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.ViewModels.Assets;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class AssetListView : ExtendedContentPage
    {
        public AssetListOptionsViewModel AssetListOptionsViewModel { get; set; }

        public AssetListView(AssetListViewModel assetListViewModel,AssetListOptionsViewModel assetListOptionsViewModel)
        {
            InitializeComponent();

            // Redraws the items already in the list control without rebuilding the page.
            assetListViewModel.RefreshListViewCommand += () => 
                                                         { 
                                                            listView.RefreshListViewItem(-1, -1, false);
                                                         };

            BindingContext = assetListViewModel;
            
            AssetListOptionsViewModel = assetListOptionsViewModel;
            // Reads BindingContext, so it must follow the assignment above.
            AssetListOptionsViewModel.AssetListViewModel = BindingContext as AssetListViewModel;

            this.Appearing += AssetListView_Appearing;
        }

        public string IdToBeRefreshed { get; set; }

        private void AssetListView_Appearing(object sender, EventArgs e)
        {
            
            if (!string.IsNullOrEmpty(IdToBeRefreshed))
            {
                if (BindingContext is AssetListViewModel _viewModel)
                {
                    Device.BeginInvokeOnMainThread(async () => 
                    {
                        var itemToBeRefreshed = _viewModel.Items.FirstOrDefault(n => n.Item.Id == IdToBeRefreshed);

                        if (itemToBeRefreshed is not null)
                        {
                            _viewModel.Items.Remove(itemToBeRefreshed);

                            // Cleared only when a match is found; otherwise the lookup repeats on
                            // the next appearance.
                            IdToBeRefreshed = null;
                        }
                    });                    
                }
            }

            if (RefreshOnAppearing)
            {
                if (BindingContext is AssetListViewModel viewModel)
                {
                    // Reset before queuing the reload so a later appearance does not reload again
                    // unless the flag is set anew.
                    RefreshOnAppearing = false;
                    Device.BeginInvokeOnMainThread(async () => await viewModel.RefreshList());
                }
            }                            
        }

        private void listView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (BindingContext is AssetListViewModel assetListViewModel)
                assetListViewModel.ShowItemActionsCommand.Execute(e.ItemData);
        }

        private async void NavigateHome(object sender, EventArgs e)
        {
            // Does nothing when the main page is not a Shell.
            if (Application.Current.MainPage is Shell shell)
                await shell.Navigation.PopToRootAsync(false);
        }

        private async void ShowMenu(object sender, EventArgs e)
        {
            await App.NavigationService.NavigateModalAsync("AssetListOptionsView", AssetListOptionsViewModel, true);
        }
    }
}
