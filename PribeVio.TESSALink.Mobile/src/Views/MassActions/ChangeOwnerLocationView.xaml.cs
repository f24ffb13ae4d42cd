/*
 * Carries the chosen assets and a location-only flag to the page for changing asset owner and
 * location, and handles that page's logout, home and menu events. The constructor sets the
 * injected view model as the binding context. The home and menu handlers act only when the app's
 * main page is a Shell, while logout swaps the main page for the login page.
 */
using System.Collections.Generic;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Jobs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views.MassActions
{
    public class ChangeOwnerLocationMessage
    {
        /// <summary>
        /// Used when the action has no job, so MyJob and MyJobTask stay null.
        /// </summary>
        public ChangeOwnerLocationMessage(IEnumerable<IAssetProjection> assets, bool changeLocationOnlyMode)
        {
            Assets = assets;
            ChangeLocationOnlyMode = changeLocationOnlyMode;
        }

        public ChangeOwnerLocationMessage(IEnumerable<IAssetProjection> assets, bool changeLocationOnlyMode, MyJob myJob, MyJobTask myJobTask)
        {
            Assets = assets;
            ChangeLocationOnlyMode = changeLocationOnlyMode;
            MyJob = myJob;
            MyJobTask = myJobTask;
        }

        public IEnumerable<IAssetProjection> Assets { get; set; }
        public bool ChangeLocationOnlyMode { get; set; }
        public MyJob MyJob { get; set; }
        public MyJobTask MyJobTask { get; set; }
    }

    public partial class ChangeOwnerLocationView : ExtendedContentPage
    {
        public ChangeOwnerLocationView(ChangeOwnerLocationViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;
        }

        private async void Logout_Clicked(object sender, System.EventArgs e)
        {
            await App.BackgroundProcessingService.SwitchMainPage<LoginView>();
        }

        private async void NavigateHome(object sender, System.EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                // Passing false pops without animation; when the main page is not a Shell, the tap
                // does nothing.
                await shell.Navigation.PopToRootAsync(false);
            }
        }

        private void ShowMenu(object sender, System.EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
            {
                // Opens the Shell's flyout menu.
                shell.FlyoutIsPresented = true;
            }
        }
    }
}
