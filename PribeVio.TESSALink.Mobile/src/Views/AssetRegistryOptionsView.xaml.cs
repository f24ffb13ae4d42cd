/*
 * Backs a Xamarin.Forms page whose HideMenu event handler leaves it by navigating back through
 * App.NavigationService.
 */
using PribeVio.Ignite;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class AssetRegistryOptionsView : ContentPage
    {
        public AssetRegistryOptionsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Being async void, HideMenu returns no task to await.
        /// </summary>
        private async void HideMenu(object sender, EventArgs e)
        {
            await App.NavigationService.GoBack();
        }
    }
}
