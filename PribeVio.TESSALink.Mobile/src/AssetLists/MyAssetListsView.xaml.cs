/*
 * Code-behind for the my asset lists page, following the same pattern as the asset lists page. On
 * every Appearing it reads BindingContext as an IMyAssetListsViewModel, subscribes a swipe reset
 * for assets added to my list, and calls Load. The popup opened from ShowAssetListPopup edits that
 * view model through a LookupViewModel and executes SearchCommand once an item is selected.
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
    public partial class MyAssetListsView : ContentPage
    {
        IMyAssetListsViewModel _myAssetListsViewModel;
        public MyAssetListsView()
        {
            InitializeComponent();

            this.Appearing += MyAssetListsView_Appearing;
            this.Disappearing += MyAssetListsView_Disappearing;
        }

        private void MyAssetListsView_Appearing(object sender, EventArgs e)
        {
            // A context of any other type yields null here, so the next line would throw.
            _myAssetListsViewModel = BindingContext as IMyAssetListsViewModel;
            _myAssetListsViewModel.AddAssetToMyList += (asset) => {
                listView.ResetSwipe();
            };
            _myAssetListsViewModel.Load();
        }

        private void MyAssetListsView_Disappearing(object sender, EventArgs e)
        {

        }

        private async void ShowAssetListPopup(object sender, EventArgs e)
        {
            // The property names come from AssetListsViewModel through nameof. They are simply the
            // strings "SelectedAssetList" and "AssetLists", applied to a MyAssetListsViewModel
            // context, whose cast throws for any other type.
            var vm = new LookupViewModel
            {
                CallingPageBindingContext = (MyAssetListsViewModel)_myAssetListsViewModel,
                ValueProperty = nameof(AssetListsViewModel.SelectedAssetList),
                ListDataProperty = nameof(AssetListsViewModel.AssetLists)
            };
            vm.OnItemSelected += () =>
            {
                _myAssetListsViewModel.SearchCommand.Execute(null);
            };
            vm.Load();
            await Navigation.PushPopupAsync(new AssetListPopup { BindingContext = vm });
        }
    }
}
