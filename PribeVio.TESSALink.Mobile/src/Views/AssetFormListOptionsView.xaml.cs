/*
 * Code-behind for an options page that only builds its XAML layout and, in HideMenu, navigates
 * back through the app's shared navigation service.
 */
using PribeVio.TESSALink.Bootstrap.Mobile;
using PribeVio.TESSALink.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class AssetFormListOptionsView : ContentPage
    {
        public AssetFormListOptionsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The (sender, EventArgs) signature fits an event handler, and async void lets it await
        /// the back navigation.
        /// </summary>
        private async void HideMenu(object sender, EventArgs e)
        {
            await App.NavigationService.GoBack();
        }
    }
}
