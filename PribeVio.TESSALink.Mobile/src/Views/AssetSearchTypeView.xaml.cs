/*
 * Shows the search-type selection page: the injected view model becomes its binding context, and
 * two event handlers use the app's Shell to return to the root page or open the flyout menu.
 */
namespace PribeVio.TESSALink.Mobile.Views
{
    using System;
    using PribeVio.Ignite.ViewModels;
    using PribeVio.TESSALink.ViewModels.Services;
    using PribeVio.TESSALink.Mobile.Components;
    using Microsoft.Extensions.DependencyInjection;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetSearchTypeView : ExtendedContentPage
    {
        public AssetSearchTypeView(AssetSearchTypeViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;
        }

        private async void NavigateHome(object sender, EventArgs e)
        {
            // Both handlers do nothing unless the main page is a Shell.
            if (Xamarin.Forms.Application.Current.MainPage is Shell shell)
                await shell.Navigation.PopToRootAsync();
        }

        private void ShowMenu(object sender, EventArgs e)
        {
            if (Xamarin.Forms.Application.Current.MainPage is Shell shell)
                shell.FlyoutIsPresented = true;
        }
    }
}
