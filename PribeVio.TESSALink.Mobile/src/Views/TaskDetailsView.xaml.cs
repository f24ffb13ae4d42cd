/*
 * Code-behind for the task details page: it binds the page to its view model, passes that model's
 * GoBackCommand to the base page, and handles the home and menu actions through the app's Shell.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PribeVio.TESSALink.Mobile.Components;

namespace PribeVio.TESSALink.Mobile.Views
{
	public partial class TaskDetailsView : ExtendedContentPage
	{
		public TaskDetailsView (TaskDetailsViewModel taskDetailsViewModel)
		{
			InitializeComponent ();
            
            BindingContext = taskDetailsViewModel;
            GoBackCommand = taskDetailsViewModel.GoBackCommand;
        }

        /// <summary>
        /// Goes to the Shell root, without animation, only when the view model has no unsaved
        /// changes or the user agrees to discard them; if the page is dirty and the user declines,
        /// it stays open.
        /// </summary>
        private async void NavigateHome(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell && BindingContext is TaskDetailsViewModel taskDetailsViewModel)
            {
                if (taskDetailsViewModel.GetIsDirty() && await App.AlertService.ShowYesNoQuestion("Do you want to discard the changes?"))
                {
                    await shell.Navigation.PopToRootAsync(false);
                }
                else if (!taskDetailsViewModel.GetIsDirty())
                {
                    await shell.Navigation.PopToRootAsync(false);
                }
            }
        }

        /// <summary>
        /// Opens the Shell flyout menu; nothing happens when the main page is not a Shell.
        /// </summary>
        private void ShowMenu(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                shell.FlyoutIsPresented = true;
            }
        }
    }
}
