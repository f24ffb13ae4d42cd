/*
 * Code-behind for the clone page: it binds the page to the injected AssetCloneViewModel and
 * handles two toolbar events. One pops the Shell's stack to its root without animation and the
 * other opens the flyout menu.
 */
using System;
using PribeVio.TESSALink.Mobile.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class AssetCloneView : ExtendedContentPage
    {
        public AssetCloneView(AssetCloneViewModel viewModel)
        {
            {
                InitializeComponent();

                BindingContext = viewModel;
            }
        }

        private async void NavigateHome(object sender, EventArgs e)
        {
            var mainPage = Xamarin.Forms.Application.Current.MainPage;
            // Outside a Shell main page, both handlers do nothing.
            if (mainPage is Shell shell)
            {
                await shell.Navigation.PopToRootAsync(false);
            }
        }

        private void ShowMenu(object sender, EventArgs e)
        {
            var mainPage = Xamarin.Forms.Application.Current.MainPage;
            if (mainPage is Shell shell)
            {
                shell.FlyoutIsPresented = true;
            }
        }
    }
}
