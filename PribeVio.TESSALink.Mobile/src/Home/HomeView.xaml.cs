/*
 * Lets the user turn a UI preview mode on or off and keeps the choice in Xamarin.Essentials
 * Preferences under "uiPreview". When the page appears, the stored flag is read back into
 * _uiPreview. The switch handler compares the new value with that field, saves it, passes it to
 * App.RegisterViews and then navigates to "HomeView" again with the current binding context.
 */
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Mobile.Controls;
using Syncfusion.XForms;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : RootContentPage
    {
        bool _uiPreview = false;
        public HomeView()
        {
            InitializeComponent();
            Appearing += HomeView_Appearing;
        }

        private void HomeView_Appearing(object sender, EventArgs e)
        {
            // When no value was ever stored, _uiPreview keeps its default of false.
            if (Preferences.ContainsKey("uiPreview"))
            {
                _uiPreview = Convert.ToBoolean(Preferences.Get("uiPreview", false));
            }
        }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            // Only a real change is acted on; toggling to the value already held does nothing.
            if (e.Value != this._uiPreview)
            {
                _uiPreview = e.Value;
                Preferences.Set("uiPreview", e.Value);
                App.RegisterViews(_uiPreview);
                // Navigation is posted to the main thread and runs after this handler returns.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await App.NavigationService.NavigateAsync("HomeView", (ViewModel)this.BindingContext, false);
                });
            }
        }
    }
}
