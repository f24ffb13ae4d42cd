using System;
using PribeVio.Ignite;
using PribeVio.Ignite.Mobile;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.Converters;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class AssetFormDetailsCompleteView : ExtendedContentPage
    {
        public AssetFormDetailsCompleteView(AssetFormDetailsCompleteViewModel viewModel)
        {
            InitializeComponent();

            // NavigateHome does nothing unless the binding context is an
            // AssetFormDetailsCompleteViewModel, so replacing it disables navigating home.
            BindingContext = viewModel;

        }

        /// <summary>
        /// Navigates to the "Home" view and confirms with the user if they want to discard changes they made on the form.
        /// </summary>
        /// <param name="sender">Object sending the event</param>
        /// <param name="e">Event arguments for the event.</param>
        private async void NavigateHome(object sender, EventArgs e)
        {
            // The root "shell" for the tabs.
            if (Application.Current.MainPage is Shell shell)
            {
                if (this.BindingContext is AssetFormDetailsCompleteViewModel vm)
                {
                    // Only a dirty form triggers the prompt. A clean form returns home straight
                    // away.
                    if (vm.GetIsDirty())
                    {
                        // If the user declines, they stay on this page with the form unchanged.
                        if (await App.AlertService.ShowYesNoQuestion("Do you want to discard the changes?"))
                        {
                            // Passing false pops the shell's navigation stack back to its root
                            // page without a transition animation.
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

        /// <summary>
        /// Opens the menu flyout.
        /// </summary>
        /// <param name="sender">Object sending the event</param>
        /// <param name="e">Event arguments for the event.</param>
        private void ShowMenu(object sender, EventArgs e)
        {
            // The root "shell" for the tabs.
            if (Application.Current.MainPage is Shell shell)
                shell.FlyoutIsPresented = true;
        }
    }
}
