/*
 * Synchronization page that reloads its SynchronizeViewModel when it appears and on
 * pull-to-refresh. It opens the progress popup, which runs the synchronization itself using the
 * same view model.
 */
using PribeVio.TESSALink.ViewModels.Settings;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.SfPullToRefresh.XForms;
using System;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Settings
{
    public partial class SynchronizeView : ContentPage
    {
        public SynchronizeView()
        {
            InitializeComponent();

            Appearing += SynchronizeView_Appearing;
            pullToRefresh.Pulling += PullToRefresh_Pulling;
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;
        }

        /// <summary>
        /// Load is called synchronously, so the refresh indicator is turned off as soon as Load
        /// returns.
        /// </summary>
        private void PullToRefresh_Refreshing(object sender, EventArgs args)
        {
            pullToRefresh.IsRefreshing = true;

            ((SynchronizeViewModel)BindingContext).Load();

            pullToRefresh.IsRefreshing = false;
        }

        private void PullToRefresh_Pulling(object sender, PullingEventArgs args)
        {
            // Leaving Cancel false lets every pull go on to a refresh.
            args.Cancel = false;
            var progress = args.Progress;
        }

        private void SynchronizeView_Appearing(object sender, EventArgs e)
        {
            SynchronizeViewModel viewModel = (SynchronizeViewModel)BindingContext;

            viewModel.Load();

            // Toolbar items are removed while no synchronization has ever happened, and nothing
            // here adds them back later.
            if (!viewModel.HasEverSynchronized)
            {
                ToolbarItems.Clear();
            }
        }

        private async void Synchronize_Clicked(object sender, EventArgs e)
        {
            // The popup shares this page's BindingContext. Because the binding is set in the
            // initializer, its BindingContextChanged handler runs before its Appearing handler
            // starts the sync.
            await Application.Current.MainPage.Navigation.PushPopupAsync(
                new SynchronizeProgressPopup() { BindingContext = BindingContext },
                true);
        }
    }
}
