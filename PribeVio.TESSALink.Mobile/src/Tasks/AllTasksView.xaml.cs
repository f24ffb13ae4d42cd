/*
 * Code-behind for the all-tasks list. On each appearance it reloads AllTasksViewModel and hooks
 * asset-added notifications so that any open swipe on the list is closed. Filter and sorting
 * popups bind directly to the page's view model. The asset list, location and owner pickers each
 * get a LookupViewModel that refers back to it by property name.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using PribeVio.TESSALink.Mobile.Popups;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.ViewModels.Tasks;

namespace PribeVio.TESSALink.Mobile.Tasks
{
    /// <summary>
    /// Represents a view for displaying all tasks.
    /// </summary>
    public partial class AllTasksView : RootContentPage
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the AllTasksView class.
        /// </summary>
        public AllTasksView()
        {
            InitializeComponent();

            Appearing += AllTasksView_Appearing;
        }

        #endregion

        #region Events

        /// <summary>
        /// The cast throws if BindingContext is not an AllTasksViewModel. A new handler is attached
        /// on every appearance, so after three appearances, three handlers each call
        /// ResetSwipe(false) when assets are added.
        /// </summary>
        private void AllTasksView_Appearing(object sender, EventArgs e)
        {
            AllTasksViewModel viewModel = (AllTasksViewModel)BindingContext;

            viewModel.Load();

            // Use "+=" to avoid overwrite
            viewModel.AddAssetsToMyList +=
                (IAsset[] addedAssets) =>
                {
                    listView.ResetSwipe(false);
                };
        }

        private async void ShowAllTasksFilterTypePopup(object sender, EventArgs e)
        {
            // The popup shares this page's BindingContext, so filter choices act on the same
            // AllTasksViewModel instance.
            await Navigation.PushPopupAsync(
                new AllTasksFilterTypePopup() { BindingContext = BindingContext },
                true);
        }

        /// <summary>
        /// Displays a popup for selecting the sorting option for all tasks.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private async void ShowAllTasksSortingPopup(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(
                new AllTasksSortingPopup() { BindingContext = BindingContext },
                true);
        }

        /// <summary>
        /// CallingPageBindingContext is null if BindingContext is not an Ignite ViewModel. The two
        /// property names come from nameof, so renaming those AllTasksViewModel members updates
        /// them here. Load runs before the popup is pushed.
        /// </summary>
        private async void ShowAssetListPopup(object sender, EventArgs e)
        {
            LookupViewModel viewModel = new LookupViewModel()
            {
                CallingPageBindingContext = BindingContext as Ignite.ViewModels.ViewModel,
                ValueProperty = nameof(AllTasksViewModel.SelectedAssetList),
                ListDataProperty = nameof(AllTasksViewModel.AssetLists)
            };

            viewModel.Load();

            await Navigation.PushPopupAsync(
                new AssetListPopup() { BindingContext = viewModel },
                true);
        }

        /// <summary>
        /// Same lookup pattern as the asset list, bound to SelectedLocation and Locations.
        /// </summary>
        private async void ShowLocationPopup(object sender, EventArgs e)
        {
            LookupViewModel viewModel = new LookupViewModel()
            {
                CallingPageBindingContext = BindingContext as Ignite.ViewModels.ViewModel,
                ValueProperty = nameof(AllTasksViewModel.SelectedLocation),
                ListDataProperty = nameof(AllTasksViewModel.Locations)
            };

            viewModel.Load();

            await Navigation.PushPopupAsync(
                new LocationPopup() { BindingContext = viewModel },
                true);
        }

        /// <summary>
        /// Same lookup pattern, bound to SelectedOwner and Owners.
        /// </summary>
        private async void ShowOwnerPopup(object sender, EventArgs e)
        {
            LookupViewModel viewModel = new LookupViewModel()
            {
                CallingPageBindingContext = BindingContext as Ignite.ViewModels.ViewModel,
                ValueProperty = nameof(AllTasksViewModel.SelectedOwner),
                ListDataProperty = nameof(AllTasksViewModel.Owners)
            };

            viewModel.Load();

            await Navigation.PushPopupAsync(
                new OwnerPopup() { BindingContext = viewModel },
                true);
        }

        #endregion
    }
}
