/*
 * Code-behind for a content view whose tap handler closes the app's Shell flyout menu.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetFormDetailsOptionsView : ContentView
    {
        public AssetFormDetailsOptionsView()
        {
            InitializeComponent();
        }

        private void HideMenu()
        {
            // If the main page is not a Shell, the tap does nothing.
            if (Application.Current.MainPage is Shell shell)
            {
                shell.FlyoutIsPresented = false;
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            HideMenu();
        }
    }
}
