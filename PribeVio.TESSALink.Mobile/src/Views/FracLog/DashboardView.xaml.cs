/*
 * Binds the frac-log dashboard to its view model, sends the page's back action to the view model's
 * GoBackCommand, and NavigateHome pops a Shell main page to its root without animation.
 */
using System;
using PribeVio.TESSALink.Mobile.Components;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views.FracLog
{
    public partial class DashboardView : ExtendedContentPage
    {
        public DashboardView(DashboardViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
            GoBackCommand = viewModel.GoBackCommand;
        }

        private async void NavigateHome(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                await shell.Navigation.PopToRootAsync(false);
            }
        }
    }
}
