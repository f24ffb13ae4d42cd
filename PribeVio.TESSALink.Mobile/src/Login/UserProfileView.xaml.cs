/*
 * Profile page code-behind that loads its view model on each appearance and, when a switch is
 * turned on, saves the preview preference, re-registers views and restarts navigation at the login
 * options page.
 */
using System;

using PribeVio.TESSALink.ViewModels.UserProfiles;
using PribeVio.TESSALink.Mobile.Views;
using PribeVio.TESSALink.Bootstrap.Mobile;

using Microsoft.Extensions.DependencyInjection;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Login
{
    public partial class UserProfileView : ContentPage
    {
        public UserProfileView()
        {
            InitializeComponent();
            Appearing += UserProfileView_Appearing;
        }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            // Turning the switch off does nothing here; only enabling it saves the preference and
            // rebuilds navigation.
            if(e.Value)
            {
                Preferences.Set("uiPreview", e.Value);
                App.RegisterViews(true);
                Device.BeginInvokeOnMainThread(() =>
                {
                    NavigationPage newRoot = new NavigationPage(ApplicationInitializer.ServiceProvider.GetRequiredService<LoginOptionsView>());
                    // Replacing MainPage discards the whole current navigation stack, including
                    // this page.
                    Application.Current.MainPage = newRoot;
                });
            }
        }

        private void UserProfileView_Appearing(object sender, EventArgs e)
        {
            ((UserProfileViewModel)this.BindingContext).Load();
        }
    }
}
