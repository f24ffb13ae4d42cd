using System;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views
{
    /// <summary>
    /// Options menu of the asset search screen, opened as a modal by name with the search view
    /// model as its binding context.
    /// </summary>
    public partial class AssetSearchOptionsView : ContentPage
    {
        public AssetSearchOptionsView()
        {
            InitializeComponent();
        }

        private async void HideMenu(object sender, EventArgs e)
        {
            await App.NavigationService.GoBack();
        }
    }
}
