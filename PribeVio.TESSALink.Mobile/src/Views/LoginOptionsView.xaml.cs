/*
 * Login options page that resets its view model to online mode each time it appears. When the
 * radio button becomes checked, it switches the app to the classic UI by saving that choice,
 * registering views again and replacing the main page.
 */
using System;
using Syncfusion.XForms.Buttons;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class LoginOptionsView : ContentPage
    {
        public LoginOptionsView(LoginOptionsViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;

            Appearing += LoginOptionsView_Appearing;
        }

        private void ChangeToClassicUI()
        {
            // The choice is saved as a preference, then views are registered again with false
            // before the main page is replaced.
            Preferences.Set("uiPreview", false);
            // App Setup
            App.RegisterViews(false);
            // Initialize Main Content View
            Device.BeginInvokeOnMainThread(() =>
            {
                // The main page is swapped on the UI thread, as Xamarin.Forms requires for
                // changing pages.
                var mainPage = Bootstrap.Mobile.ApplicationInitializer.Initialize<MainContentPage>();
                Application.Current.MainPage = mainPage;
            });
        }

        private void LoginOptionsView_Appearing(object sender, EventArgs e)
        {
            // change buttons and radio buttons back to the default
            // state when the view appears
            if (BindingContext != null)
                if (BindingContext is LoginOptionsViewModel vm)
                    vm.UseOnlineLineMode = true;
        }

        private void SfRadioButton_StateChanged(object sender, StateChangedEventArgs e)
        {
            // IsChecked is nullable, and only a true value switches the UI; a null or false state
            // does nothing.
            if (e.IsChecked != null)
            {
                if ((bool)e.IsChecked)
                {
                    ChangeToClassicUI();
                }
            }
        }
    }
}
