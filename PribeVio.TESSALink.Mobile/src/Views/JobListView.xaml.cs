/*
 * Hosts the job list page, bound to a JobListViewModel. It gives the view model a callback that
 * redraws list rows, and it reloads the jobs when the page appears with its refresh flag set. The
 * toolbar handlers act only when the main page is a Shell.
 */
using System;
using PribeVio.TESSALink.Mobile.Components;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class JobListView : ExtendedContentPage
    {
        public JobListView(JobListViewModel jobListViewModel)
        {
            InitializeComponent();

            // The view model calls this after toggling an item's action panel, so rows redraw
            // without rebuilding the collection. It is set here, before any item action can run,
            // because the view model invokes it directly.
            jobListViewModel.RefreshListViewCommand += () =>
            {
                listView.RefreshListViewItem(-1, -1, false);
            };

            BindingContext = jobListViewModel;

            Appearing += JobListView_Appearing;
        }

        private void JobListView_Appearing(object sender, EventArgs e)
        {
            if (RefreshOnAppearing)
            {
                var vm = BindingContext as JobListViewModel;
                if (vm != null)
                {
                    // The flag is cleared before the load is queued, so one request to refresh
                    // gives one reload.
                    RefreshOnAppearing = false;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await App.BackgroundProcessingService.Run(async () => await vm.LoadView(), false);
                    });
                }
            }
        }

        private async void NavigateHome(object sender, EventArgs e)
        {
            // If the main page is not a Shell, the tap does nothing.
            var shell = Application.Current.MainPage as Shell;
            if (shell != null)
                await shell.Navigation.PopToRootAsync(false);
        }

        private void ShowMenu(object sender, EventArgs e)
        {
            var shell = Application.Current.MainPage as Shell;
            if (shell != null)
                shell.FlyoutIsPresented = true;
        }
    }
}
