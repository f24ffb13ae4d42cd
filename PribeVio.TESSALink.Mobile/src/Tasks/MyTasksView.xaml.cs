using Rg.Plugins.Popup.Extensions;
using System;
using PribeVio.TESSALink.Mobile.Popups;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.ViewModels.Tasks;

namespace PribeVio.TESSALink.Mobile.Tasks
{
    /// <summary>
    /// Represents a view for displaying my tasks.
    /// </summary>
    public partial class MyTasksView : RootContentPage
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the MyTasksView class.
        /// </summary>
        public MyTasksView()
        {
            InitializeComponent();

            Appearing += MyTasksView_Appearing;
        }

        #endregion

        #region Events

        private void MyTasksView_Appearing(object sender, EventArgs e)
        {
            // The BindingContext must be a MyTasksViewModel, or the cast throws.
            MyTasksViewModel viewModel = (MyTasksViewModel)BindingContext;

            // Reloads on every appearance, so the list reflects changes made elsewhere.
            viewModel.Load();

            // Use "+=" to avoid overwrite
            viewModel.AddAssetsToMyList +=
                (IAsset[] addedAssets) =>
                {
                    listView.ResetSwipe(false);
                };
        }

        /// <summary>
        /// Displays a popup for selecting the sorting option for my tasks.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private async void ShowAllTasksSortingPopup(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(
                new MyTasksSortingPopup() { BindingContext = BindingContext },
                true);
        }

        private async void ShowAssetListPopup(object sender, EventArgs e)
        {
            // The selected asset list is written back to this view model through the named
            // properties.
            LookupViewModel viewModel = new LookupViewModel()
            {
                CallingPageBindingContext = BindingContext as Ignite.ViewModels.ViewModel,
                ValueProperty = nameof(MyTasksViewModel.SelectedAssetList),
                ListDataProperty = nameof(MyTasksViewModel.AssetLists)
            };

            viewModel.Load();

            await Navigation.PushPopupAsync(
                new AssetListPopup() { BindingContext = viewModel },
                true);
        }

        #endregion
    }
}
