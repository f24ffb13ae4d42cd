/*
 * Code-behind for a page that loads its XAML layout and closes itself by navigating back through
 * the app-wide navigation service.
 */
using PribeVio.TESSALink.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class AssetListOptionsView : ContentPage
    {
        public AssetListOptionsView ()
		{
			InitializeComponent ();
		}

        /// <summary>
        /// Uses async void to match the event-handler signature, so GoBack's exceptions aren't
        /// caught here.
        /// </summary>
        private async void HideMenu(object sender, EventArgs e)
        {
            await App.NavigationService.GoBack();
        }
    }
}
