/*
 * Shows one asset attribute's details bound to an AssetAttributeDetailsViewModel and offers two
 * Shell handlers: NavigateHome returns the Shell to its root page and ShowMenu opens the Shell
 * flyout. Both handlers do nothing when the main page is not a Shell.
 */
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.ViewModels;
using PribeVio.TESSALink.ViewModels.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    /// <summary>
    /// AssetAttributeDetailsView is used to display the Attribute and its Values.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class AssetAttributeDetailsView : ExtendedContentPage
    {
        public AssetAttributeDetailsView(AssetAttributeDetailsViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;
            // Exposes the view model's back command through the page's own GoBackCommand.
            GoBackCommand = viewModel.GoBackCommand;

        }

        private async void NavigateHome(object sender, System.EventArgs e)
        {
            var mainPage = Application.Current.MainPage;
            if (mainPage is Shell shell)
            {
                // If the binding context is not this view model, nothing happens and the page
                // stays open.
                if (this.BindingContext is AssetAttributeDetailsViewModel viewModel)
                {
                    if (viewModel.GetIsDirty())
                    {
                        // Answering no keeps the page and its unsaved edits; both pops to root run
                        // without animation.
                        if (await App.AlertService.ShowYesNoQuestion("Do you want to discard the changes?"))
                            await shell.Navigation.PopToRootAsync(false);
                    }
                    else
                    {
                        await shell.Navigation.PopToRootAsync(false);
                    }
                }
            }
        }

        /// <summary>
        /// ShowMenu method displays the Menu if Shell based navigation is enabled.
        /// </summary>
        private void ShowMenu(object sender, System.EventArgs e)
        {
                Shell shell = Application.Current.MainPage as Shell;
                if (shell != null)
                {
                    shell.FlyoutIsPresented = true;
                }
        }
    }
}
