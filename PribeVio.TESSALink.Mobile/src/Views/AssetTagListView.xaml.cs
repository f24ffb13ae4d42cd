/*
 * Shows the asset tag list page: the injected view model becomes its binding context and supplies
 * the page's go-back command, while two handlers use the app's Shell to pop to the root or open
 * the flyout menu.
 */
using System;
using PribeVio.TESSALink.Mobile.Services;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    /// <summary>
    /// AssetTagListView
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetTagListView : Components.ExtendedContentPage
    {
        public AssetTagListView(AssetTagListViewModel assetTagListViewModel)
        {
            InitializeComponent();
            BindingContext = assetTagListViewModel;
            // The page's back action runs the view model's own command rather than separate page
            // logic.
            GoBackCommand = assetTagListViewModel.GoBackCommand;
        }

        private async void NavigateHome(object sender, EventArgs e)
        {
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
