/*
 * Sets up the home page: the view model is resolved from the service provider, shared with a
 * separate options view and loaded right away. Tag and barcode handlers are attached on Appearing
 * and detached on Disappearing, so they are live only while the page is shown. Permission requests
 * hang off Appeared, which Android attaches once in the constructor and iOS attaches on each
 * Appearing, while Disappearing detaches it on both. A set RefreshHomeView flag causes one reload
 * on the next appearance.
 */
using PribeVio.TESSALink.Bootstrap.Mobile;
using PribeVio.TESSALink.Mobile.Components;
using Microsoft.Extensions.DependencyInjection;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    public partial class HomeView : ExtendedContentPage
    {
        private readonly HomeOptionsView _homeOptionsView;

        public HomeView()
        {
            InitializeComponent();

            // Later handlers cast BindingContext to HomeViewModel, so they rely on this
            // assignment.
            BindingContext = ApplicationInitializer.ServiceProvider.GetRequiredService<HomeViewModel>();

            _homeOptionsView = ApplicationInitializer.ServiceProvider.GetRequiredService<HomeOptionsView>();

            // Both views bind to the same view model instance.
            _homeOptionsView.BindingContext = BindingContext;

            (BindingContext as HomeViewModel).Load();

            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android this is attached only once; Disappearing removes it and Appearing
                // re-adds it only on iOS, so Android asks for permissions on the first appearance
                // only.
                Appeared += HomeView_Appeared;
            }

            Appearing += HomeView_Appearing;
            Disappearing += HomeView_Disappearing;
        }

        private void HomeView_Appeared(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Each request is awaited before the next one starts, and the results are
                // discarded.
                await Permissions.RequestAsync<Permissions.Camera>();
                await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                await Permissions.RequestAsync<Permissions.Photos>();
                await Permissions.RequestAsync<Permissions.StorageRead>();
                await Permissions.RequestAsync<Permissions.StorageWrite>();
            });
        }

        private void HomeView_Appearing(object sender, EventArgs e)
        {
            HomeViewModel homeViewModel = BindingContext as HomeViewModel;

            if (homeViewModel != null)
            {
                // Subscribed on every appearance and balanced by the unsubscription in
                // Disappearing, so handlers do not pile up.
                App.OnTagRead += homeViewModel.OnTagRead;
                App.OnBarcodeRead += homeViewModel.OnBarcodeRead;
                // The badge is re-read from the session's pinned assets each time the page
                // appears.
                homeViewModel.PinnedBadge = App.CurrentSessionService.PinnedAssets.Count;
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                Appeared += HomeView_Appeared;
            }

            if(App.RefreshHomeView)
            {
                homeViewModel = BindingContext as HomeViewModel;

                if(homeViewModel != null)
                { 
                   // The flag is cleared before the reload is queued, so one set of the flag gives
                   // exactly one reload.
                   App.RefreshHomeView = false;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await App.BackgroundProcessingService.Run(async () => await homeViewModel.LoadView(), false);
                    });
                }
            }
        }

        private void HomeView_Disappearing(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                App.OnTagRead -= (BindingContext as HomeViewModel).OnTagRead;
                App.OnBarcodeRead -= (BindingContext as HomeViewModel).OnBarcodeRead;
            });

            Appeared -= HomeView_Appeared;
        }

        private async void Logout_Clicked(object sender, EventArgs e)
        {
            bool confirmation = await App.AlertService.ShowYesNoQuestion("Are you sure that you want to logout now?");

            if (confirmation)
            {
                App.RegisterViews(true);
                await App.BackgroundProcessingService.SwitchMainPage<LoginOptionsView>();
            }
        }

        private async void Settings_Clicked(object sender, EventArgs e)
        {
            await App.BackgroundProcessingService.Navigate<SettingsView>();
        }
    }
}
