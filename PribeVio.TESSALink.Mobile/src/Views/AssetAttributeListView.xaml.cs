/*
 * Code-behind for the asset attribute list page. It binds the page to its view model and reuses
 * that view model's GoBackCommand, and its two handlers act on the app's Shell: one returns to the
 * root page, the other opens the flyout menu.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PribeVio.Ignite.Services;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.ViewModels.Services;
using System;
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Mobile.Views
{
    /// <summary>
    /// A View for displaying a list of existing <see cref="TESSALink.Model.Assets.AssetAttribute"/> objects.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetAttributeListView : ExtendedContentPage
    {
        public AssetAttributeListView(AssetAttributeListViewModel assetAttributeListViewModel)
        {
            InitializeComponent();

            BindingContext = assetAttributeListViewModel;

            // The page's back handling runs the view model's own command, so the navigation logic
            // lives in one place.
            GoBackCommand = assetAttributeListViewModel.GoBackCommand;
        }

        private async void NavigateHome(object sender, EventArgs e)
        {
            // Both handlers do nothing when the main page is not a Shell.
            if (Application.Current.MainPage is Shell shell)
            {
                // Pops every pushed page without animation, leaving only the root.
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
