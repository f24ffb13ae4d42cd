/*
 * Code-behind for the chip id page: it binds the injected view model and, only while the page is
 * visible, routes the app-wide OnTagRead event to that view model's handler. The toolbar handlers
 * log out, pop to the root page or open the flyout.
 */
using PribeVio.TESSALink.Mobile.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views.MassActions {
    public partial class AddChipIdView : ExtendedContentPage {
        
        public AddChipIdView(AddChipIdViewModel viewModel) {
            InitializeComponent();
            BindingContext = viewModel;
            Appearing += AddChipIdView_Appearing;
            Disappearing += AddChipIdView_Disappearing;
        }

        private void AddChipIdView_Appearing(object sender, System.EventArgs e) {
            // Subscribing on Appearing and unsubscribing on Disappearing pairs each += with a -=
            // so a hidden page gets no reads; both depend on BindingContext still being the same
            // AddChipIdViewModel, or the -= would not remove the handler.
            App.OnTagRead += (BindingContext as AddChipIdViewModel).OnTagRead;
        }

        private void AddChipIdView_Disappearing(object sender, System.EventArgs e) {
            App.OnTagRead -= (BindingContext as AddChipIdViewModel).OnTagRead;
        }

        async void Logout_Clicked(object sender, System.EventArgs e) {
            await App.BackgroundProcessingService.SwitchMainPage<LoginView>();
        }

        async void NavigateHome(object sender, System.EventArgs e) {
            if (Application.Current.MainPage is Shell shell) {
                await shell.Navigation.PopToRootAsync(false);
            }
        }

        void ShowMenu(object sender, System.EventArgs e) {
            if (Application.Current.MainPage is Shell shell) {
                shell.FlyoutIsPresented = true;
            }
        }
    }
}
