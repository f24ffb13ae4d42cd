/*
 * Code-behind for the barcode page: it sets the injected view model as the binding context and
 * handles the toolbar events that log out, return to the root page and open the flyout menu.
 */
using PribeVio.TESSALink.Mobile.Components;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views.MassActions {
    public partial class AddBarcodeView : ExtendedContentPage {
        
        public AddBarcodeView(AddBarcodeViewModel viewModel) {
            InitializeComponent();
            BindingContext = viewModel;
        }

        async void Logout_Clicked(object sender, System.EventArgs e) {
            await App.BackgroundProcessingService.SwitchMainPage<LoginView>();
        }

        /// <summary>
        /// Both navigation handlers act only when the main page is a Shell and do nothing
        /// otherwise.
        /// </summary>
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
