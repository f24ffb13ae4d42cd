/*
 * Hosts a work order's details page, bound to the WorkOrderDetailsViewModel passed in. The
 * Appearing handler refreshes the pallet list once for each RefreshOnAppearing request. Two other
 * handlers work within the app Shell, one going back to the root page and one opening the flyout
 * menu.
 */
using PribeVio.Ignite.Mobile.Controls;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.ViewModels;
using PribeVio.TESSALink.Model.WorkOrders;
using PribeVio.TESSALink.Bootstrap;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views.FracLog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkOrderDetailsView
    {
        public WorkOrderDetailsView(WorkOrderDetailsViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;

            Appearing += WorkOrderDetailsView_Appearing;
        }

        private async void NavigateHome(object sender, EventArgs e)
        {
            // Does nothing when the main page is not a Shell, and the pop runs without animation.
            if (Application.Current.MainPage is Shell shell) await shell.Navigation.PopToRootAsync(false);
        }

        private void ShowMenu(object sender, EventArgs e)
        {
            // Has no effect unless the main page is a Shell.
            if (Application.Current.MainPage is Shell shell) shell.FlyoutIsPresented = true;
        }

        private void WorkOrderDetailsView_Appearing(object sender, EventArgs e)
        {
            if (RefreshOnAppearing && BindingContext is WorkOrderDetailsViewModel viewModel)
            {
                // The flag is cleared before the refresh is queued, so appearing again before the
                // refresh finishes does not start a second one.
                RefreshOnAppearing = false;

                Device.BeginInvokeOnMainThread(async () => await App.BackgroundProcessingService.Run(async () => await viewModel.RefreshPalletList(), false));
            }
        }
    }
}
