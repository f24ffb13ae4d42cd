/*
 * Page showing a hose string's connection details. It binds the view model passed in and wires the
 * view model's refresh event to the page's list, so the view model can redraw the rows. Its two
 * handlers act on the app's Shell in the same way as on the list page.
 */
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HoseSTSTimerConnectionView : ExtendedContentPage
    {
        public HoseSTSTimerConnectionView(HoseSTSTimerConnectionViewModel hoseSTSTimerConnectionViewModel)
        {
            InitializeComponent();

            // This subscription is never removed here, so the list stays tied to this view model
            // for as long as the view model lives.
            hoseSTSTimerConnectionViewModel.RefreshListViewCommand += () => listView.RefreshListViewItem(-1, -1, false);

            BindingContext = hoseSTSTimerConnectionViewModel;
        }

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
