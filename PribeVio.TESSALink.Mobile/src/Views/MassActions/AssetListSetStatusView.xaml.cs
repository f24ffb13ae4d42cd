/*
 * Code-behind for the set-status page. It binds the injected view model and makes the page's back
 * action run that view model's cancel command.
 */
using PribeVio.TESSALink.Mobile.Components;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views.MassActions {
    public partial class AssetListSetStatusView : ExtendedContentPage {

        public AssetListSetStatusView(AssetListSetStatusViewModel viewModel) {
            InitializeComponent();
            BindingContext = viewModel;
            GoBackCommand = viewModel.CancelCommand;
        }

        async void NavigateHome(object sender, System.EventArgs e) {
            // If the main page is not a Shell, tapping home does nothing; PopToRootAsync(false)
            // returns to the root without animation.
            if (Application.Current.MainPage is Shell shell) {
               await shell.Navigation.PopToRootAsync(false);
            }
        }
    }
}
