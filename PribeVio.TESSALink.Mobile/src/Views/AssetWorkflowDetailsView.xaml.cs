/*
 * Code-behind for the asset workflow details page. It binds the given view model and uses its
 * GoBackCommand as the page's back command. When the page appears with RefreshOnAppearing set, it
 * reloads the workflow's forms. The home and menu handlers act on the application's Shell when the
 * Shell is the main page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PribeVio.TESSALink.Mobile.Components;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class AssetWorkflowDetailsView : ExtendedContentPage
    {
        public AssetWorkflowDetailsView(AssetWorkflowDetailsViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;

            GoBackCommand = viewModel.GoBackCommand;
            Appearing += AssetWorkflowDetailsView_Appearing;
        }

        private void AssetWorkflowDetailsView_Appearing(object sender, EventArgs e)
        {
            // The flag is cleared before the reload is queued, so one refresh request leads to a
            // single GetForms run.
            if (RefreshOnAppearing)
            {
                if (BindingContext is AssetWorkflowDetailsViewModel viewModel)
                {
                    RefreshOnAppearing = false;
                    Device.BeginInvokeOnMainThread(async () => await App.BackgroundProcessingService.Run(async () => await viewModel.GetForms()));
                }
            }
        }

        private async void NavigateHome(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                await shell.Navigation.PopToRootAsync(false);
            }
        }

        private void ShowMenu(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                shell.FlyoutIsPresented = true;
            }
        }
    }
}
