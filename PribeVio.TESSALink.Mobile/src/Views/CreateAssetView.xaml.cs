/*
 * Binds the page to the given CreateAssetViewModel, re-lays out the action bar each time the page
 * appears, and handles going home and opening the menu. Both handlers act only when the app's main
 * page is a Shell.
 */
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Jobs;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    /// <summary>
    /// Represents the view for the Create Asset screen.
    /// </summary>
    public partial class CreateAssetView : ExtendedContentPage
    {
        /// <summary>
        /// Constructor for CreateAssetView
        /// </summary>
        /// <param name="viewModel">Reference to the instance of <see cref="CreateAssetViewModel"/></param>
        public CreateAssetView(CreateAssetViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
            // The page's back command is taken from the view model.
            GoBackCommand = viewModel.GoBackCommand;
            Appearing += CreateAssetView_Appearing;
        }

        private void CreateAssetView_Appearing(object sender, EventArgs e)
        {
            // Runs on every Appearing event, not just the first.
            actionBar.ForceLayout();
        }

        private async void NavigateHome(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                // If the binding context is not a CreateAssetViewModel, tapping home does nothing.
                if (BindingContext is CreateAssetViewModel viewModel)
                {
                    if (viewModel.GetIsDirty())
                    {
                        // Unsaved changes are discarded only on a yes answer; on no the page stays
                        // open.
                        if (await App.AlertService.ShowYesNoQuestion("Do you want to discard the changes?"))
                        {
                            // Pops every page above the root, without animation.
                            await shell.Navigation.PopToRootAsync(false);
                        }
                    }
                    else
                    {
                        await shell.Navigation.PopToRootAsync(false);
                    }
                }               
            }
        }

        private void ShowMenu(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                // Opens the Shell flyout.
                shell.FlyoutIsPresented = true;
            }
        }
    }
}
