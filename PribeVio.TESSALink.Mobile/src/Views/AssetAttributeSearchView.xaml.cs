/*
 * Code-behind for the attribute search page. It binds the injected view model and puts the
 * keyboard focus on the search entry each time the page appears and whenever ManualEntryCommand
 * runs. The two event handlers act only when the application's main page is a Shell, popping to
 * the root without animation or opening the flyout menu.
 */
namespace PribeVio.TESSALink.Mobile.Views
{
    using PribeVio.Ignite.ViewModels;
    using PribeVio.TESSALink.Mobile.Components;
    using System;
    using System.Windows.Input;
    using Xamarin.Forms;

    public partial class AssetAttributeSearchView : ExtendedContentPage
    {
        public AssetAttributeSearchView(AssetAttributeSearchViewModel assetAttributeSearchViewModel)
        {
            InitializeComponent();
            ManualEntryCommand = new RelayCommand(OnManualEntry);
            this.BindingContext = assetAttributeSearchViewModel;
        }

        public ICommand ManualEntryCommand { get; set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            searchEntry.Focus();
        }

        private async void NavigateHome(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell mainPage)
            {
                await mainPage.Navigation.PopToRootAsync(false);
            }
        }

        private void OnManualEntry()
        {
            searchEntry.Focus();
        }

        private void ShowMenu(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell mainPage)
            {
                mainPage.FlyoutIsPresented = true;
            }
        }
    }
}
