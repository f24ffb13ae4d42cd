/*
 * Code-behind for a settings page: it binds the view model, shows the current tag reader's name
 * each time the page appears, and handles logout, home navigation, the menu and a preview switch.
 * Logging out re-registers views and swaps the main page to the login options. Turning the switch
 * off stores the preference, re-registers views and replaces the main page with the main contents
 * view, which loads its records before going home.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System;
using PribeVio.TESSALink.ViewModels.MainContents;
using PribeVio.TESSALink.Mobile.MainContents;
using Microsoft.Extensions.DependencyInjection;

namespace PribeVio.TESSALink.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsView
	{
		public SettingsView (SettingsViewModel viewModel)
		{
			InitializeComponent ();
            BindingContext = viewModel;
            // Exposes the view model's go-back command on the page itself.
            this.GoBackCommand = viewModel.GoBackCommand;
            this.Appearing += SettingsView_Appearing;
        }

        private async void Logout_Clicked(object sender, EventArgs e)
        {
            var logout = await App.AlertService.ShowYesNoQuestion("Are you sure that you want to logout now?");
            if (logout)
            {
                // Views are re-registered with true here and with false when the preview switch is
                // turned off.
                App.RegisterViews(true);
                await App.BackgroundProcessingService.SwitchMainPage<LoginOptionsView>();
            }
        }

        private async void NavigateHome(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                await shell.Navigation.PopToRootAsync(false);
            }
        }

        private void SettingsView_Appearing(object sender, EventArgs e)
        {
            if (BindingContext is SettingsViewModel model)
            {
                // Refreshed on each appearance so that a reader chosen elsewhere shows here; it is
                // null when no reader is set.
                model.TagReaderName = App.TagReader?.Name;
            }
        }

        private void ShowMenu(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                shell.FlyoutIsPresented = true;
            }
        }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            // Only turning the switch off acts, so the stored preference is always false; turning
            // it on does nothing here.
            if (!e.Value)
            {
                Preferences.Set("uiPreview", e.Value);
                App.RegisterViews(false);

                // The main page swap is queued on the main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    var mainContentsViewModel = App.ServiceProvider.GetRequiredService<IMainContentsViewModel>();
                    var mainContents = App.ServiceProvider.GetRequiredService<MainContentsView>();
                    mainContents.BindingContext = App.ServiceProvider.GetRequiredService<IMainContentsViewModel>();
                    Xamarin.Forms.Application.Current.MainPage = mainContents;

                    // Records are loaded before NavigateToHome, so home is shown after they
                    // arrive.
                    await mainContentsViewModel.LoadDependentRecords(true);
                    ((MainContentsViewModel)mainContentsViewModel).NavigateToHome();
                }); 
            }
        }
    }
}
