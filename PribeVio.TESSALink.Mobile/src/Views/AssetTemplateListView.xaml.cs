/*
 * Hosts the asset template list page: it binds the given view model, routes the page's back action
 * to the view model's CancelCommand, and offers handlers that pop to the root page or open the
 * flyout menu.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class AssetTemplateListView : Components.ExtendedContentPage
    {
        public AssetTemplateListView(AssetTemplateListViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;

            GoBackCommand = viewModel.CancelCommand;
        }

        private async void NavigateHome(object sender, EventArgs e)
        {
            // Both handlers do nothing unless the main page is a Shell.
            if (Application.Current.MainPage is Shell shell)
            {
                await shell.Navigation.PopToRootAsync(false);
            }
        }

        private void ShowMenu(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                shell.FlyoutIsPresented = true;
            }
        }
    }
}
