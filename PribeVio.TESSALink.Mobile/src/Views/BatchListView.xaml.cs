/*
 * Code-behind for the batch list page, bound to a BatchListViewModel that can ask the page to
 * refresh its list. The model's tag-read handler is attached to the app-wide OnTagRead event only
 * while the page is visible. Home navigation asks before discarding unsaved changes, and the menu
 * opens an options modal that shares the same model.
 */
using System;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class BatchListView
    {
        public BatchListView(BatchListViewModel viewModel)
        {
            InitializeComponent();
            viewModel.RefreshListViewCommand += () => listView.RefreshListViewItem(-1, -1, false);
            BindingContext = viewModel;

            Appearing += BatchListView_Appearing;
            Disappearing += BatchListView_Disappearing;
        }
        #region events

        private void BatchListView_Appearing(object sender, EventArgs e)
        {
            // Removal in Disappearing only matches if BindingContext is still this same model.
            App.OnTagRead += (BindingContext as BatchListViewModel).OnTagRead;
        }

        private void BatchListView_Disappearing(object sender, EventArgs e)
        {
            App.OnTagRead -= (BindingContext as BatchListViewModel).OnTagRead;
        }

        private async void NavigateHome(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                if (BindingContext is BatchListViewModel viewModel)
                {
                    // Pops to the root only when the user agrees to lose unsaved changes;
                    // answering no leaves the page open.
                    if (viewModel.GetIsDirty())
                    {
                        if (await App.AlertService.ShowYesNoQuestion("Do you want to discard the changes?"))
                        {
                            await shell.Navigation.PopToRootAsync(false);
                        }
                    }
                    else
                    {
                        await shell.Navigation.PopToRootAsync(false);
                    }
                }
            }
         }
        private async void ShowMenu(object sender, EventArgs e)
        {
            // Passing the same model lets the options modal act on this list's state.
            await App.NavigationService.NavigateModalAsync(nameof(BatchListOptionsView), BindingContext as BatchListViewModel, true);
        }
        #endregion
    }
}
