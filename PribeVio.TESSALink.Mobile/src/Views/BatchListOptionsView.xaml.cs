/*
 * A page whose code only loads its XAML layout and, through HideMenu, closes itself by navigating
 * back via App.NavigationService.
 */
using PribeVio.TESSALink.Mobile.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class BatchListOptionsView : ContentPage
    {
        public BatchListOptionsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This handler is async void, so an exception from GoBack reaches no awaiting caller.
        /// </summary>
        private async void HideMenu(object sender, EventArgs e)
        {
            await App.NavigationService.GoBack();
        }
    }
}
