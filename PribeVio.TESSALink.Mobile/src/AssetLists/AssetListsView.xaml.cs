/*
 * Code-behind for the asset lists page. Each time the page appears, it treats its BindingContext
 * as an IAssetListsViewModel and subscribes a handler that resets the list's swipe when an asset
 * is added to my list. It then loads the view model. The list popup edits the same view model
 * through a LookupViewModel and reruns the search once an item is picked.
 */
using PribeVio.TESSALink.Mobile.Popups;
using PribeVio.TESSALink.ViewModels.AssetLists;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.AssetLists
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetListsView : ContentPage
    {
        IAssetListsViewModel _assetListsViewModel;
        public AssetListsView()
        {
            InitializeComponent();

            this.Appearing += AssetListsView_Appearing;
            this.Disappearing += AssetListsView_Disappearing;
        }

        private void AssetListsView_Appearing(object sender, EventArgs e)
        {
            // The as-cast gives null for any other context type, and the next line would then
            // throw, so the page must be bound to an IAssetListsViewModel.
            _assetListsViewModel = BindingContext as IAssetListsViewModel;
            _assetListsViewModel.AddAssetToMyList += (asset) => {
                listView.ResetSwipe();
            };
            _assetListsViewModel.Load();
        }

        private void AssetListsView_Disappearing(object sender, EventArgs e)
        {
           
        }

        private async void ShowAssetListPopup(object sender, EventArgs e)
        {
            // This needs a prior Appearing to have set the field. The context must be the concrete
            // AssetListsViewModel, or the cast throws. The lookup is told which properties hold
            // the selection and the choices by name only.
            var vm = new LookupViewModel
            {
                CallingPageBindingContext = (AssetListsViewModel)_assetListsViewModel,
                ValueProperty = nameof(AssetListsViewModel.SelectedAssetList),
                ListDataProperty = nameof(AssetListsViewModel.AssetLists)
            };
            vm.OnItemSelected += () =>
            {
                _assetListsViewModel.SearchCommand.Execute(null);
            };
            vm.Load();
            await Navigation.PushPopupAsync(new AssetListPopup { BindingContext = vm });
        }
    }
}
