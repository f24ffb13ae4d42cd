/*
 * Hosts the hose string search screen with the injected view model as its binding context. It
 * forwards the app's tag-read and barcode-read events to that view model only while the page is on
 * screen.
 */
using System.Windows.Input;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.Ignite.ViewModels;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class HoseSTSTimerSearchView : ExtendedContentPage
    {
        public HoseSTSTimerSearchView(HoseSTSTimerSearchViewModel hoseSTSTimerSearchViewModel)
        {
            InitializeComponent();

            BindingContext = hoseSTSTimerSearchViewModel;

            // Focuses the searchEntry element declared in the page markup, so the user can type an
            // identifier by hand.
            ManualEntryCommand = new RelayCommand(OnManualEntry);
        }

        public ICommand ManualEntryCommand { get; set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Handlers are attached here and detached in OnDisappearing. This way a hidden page
            // stops receiving reads, and repeated appearances do not add duplicate handlers.
            if (BindingContext is HoseSTSTimerSearchViewModel viewModel)
            {
                App.OnTagRead += viewModel.OnTagRead;
                App.OnBarcodeRead += viewModel.OnBarcodeRead;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            App.OnTagRead -= (BindingContext as HoseSTSTimerSearchViewModel).OnTagRead;
            App.OnBarcodeRead -= (BindingContext as HoseSTSTimerSearchViewModel).OnBarcodeRead;
        }

        /// <summary>
        /// Both event handlers act only when the main page is a Shell. This one pops to the root
        /// page without animation.
        /// </summary>
        private async void NavigateHome(object sender, System.EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                await shell.Navigation.PopToRootAsync(false);
            }
        }

        private void OnManualEntry()
        {
            searchEntry.Focus();
        }

        private void ShowMenu(object sender, System.EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                shell.FlyoutIsPresented = true;
            }
        }
    }
}
