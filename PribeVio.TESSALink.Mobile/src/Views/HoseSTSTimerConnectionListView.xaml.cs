/*
 * Page for choosing where to connect a hose. It takes its view model through the constructor and
 * binds it, and its two handlers act on the app's Shell.
 */
using PribeVio.TESSALink.Mobile.Components;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HoseSTSTimerConnectionListView : ExtendedContentPage
    {
        public HoseSTSTimerConnectionListView(HoseSTSTimerConnectionListViewModel hoseSTSTimerConnectionListViewModel)
        {
            InitializeComponent();

            BindingContext = hoseSTSTimerConnectionListViewModel;
        }

        /// <summary>
        /// Both handlers do nothing when the main page is not a Shell. This one pops back to the
        /// root without animation.
        /// </summary>
        private async void NavigateHome(object sender, EventArgs e)
        {
            var shell = Application.Current.MainPage as Shell;
            if (shell != null)
                await shell.Navigation.PopToRootAsync(false);
        }

        private void ShowMenu(object sender, EventArgs e)
        {
            var shell = Application.Current.MainPage as Shell;
            if (shell != null)
                shell.FlyoutIsPresented = true;
        }
    }
}
