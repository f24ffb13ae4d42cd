/*
 * Shows the page that starts an asset search and binds the injected AssetSearchViewModel to both
 * itself and the options view. Appearing refreshes the pinned badge and subscribes the view
 * model's OnTagRead to App.OnTagRead. Disappearing unfocuses the search entry and removes that
 * subscription, so scanned tags reach the view model only while the page is shown.
 */
namespace PribeVio.TESSALink.Mobile.Views
{
    using System;
    using PribeVio.Ignite;
    using PribeVio.Ignite.ViewModels;
    using PribeVio.TESSALink.Mobile.Services;
    using PribeVio.TESSALink.Mobile.ViewModels;
    using PribeVio.TESSALink.ViewModels.Services;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Asset search view.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssetSearchView : Components.ExtendedContentPage
    {
        private readonly AssetSearchOptionsView _assetSearchOptionsView;
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private bool _uiPreview;

        public AssetSearchView(AssetSearchViewModel assetSearchViewModel, AssetSearchOptionsView assetSearchOptionsView, IBackgroundProcessingService backgroundProcessingService)
        {
            InitializeComponent();

            _backgroundProcessingService = backgroundProcessingService;
            ManualEntryCommand = new RelayCommand(OnManualEntry);
            BindingContext = assetSearchViewModel;
            _assetSearchOptionsView = assetSearchOptionsView;
            // The options view shares this page's binding context, so both work on the same view
            // model and search criteria.
            _assetSearchOptionsView.BindingContext = BindingContext;

            // On Android the Appeared handler is attached once, here; on iOS it is attached in the
            // Appearing handler instead.
            if (Device.RuntimePlatform == "Android")
                Appeared += AssetSearchView_Appeared;

            Appearing += AssetSearchView_Appearing;
            Disappearing += AssetSearchView_Disappearing;
        }

        public System.Windows.Input.ICommand ManualEntryCommand { get; set; }

        private void AssetSearchView_Appeared(object sender, EventArgs e)
        {
            // The focus change is posted to the main thread, since UI controls must be changed
            // there.
            Device.BeginInvokeOnMainThread(() =>
            {
                searchEntry.Focus();
            });
        }

        private void AssetSearchView_Appearing(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
                Appeared += AssetSearchView_Appeared;

            // _uiPreview changes only when the preference exists; otherwise it keeps its last
            // value, which starts as false.
            if (Preferences.ContainsKey("uiPreview"))
                _uiPreview = Convert.ToBoolean(Preferences.Get("uiPreview", false));

            (BindingContext as AssetSearchViewModel).RefreshBadge();
            // This pairs with the removal in Disappearing, so tag reads start a search only while
            // this page is visible.
            App.OnTagRead += (BindingContext as AssetSearchViewModel).OnTagRead;
        }

        private void AssetSearchView_Disappearing(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                searchEntry.Unfocus();
            });

            App.OnTagRead -= (BindingContext as AssetSearchViewModel).OnTagRead;
        }

        private async void NavigateHome(object sender, EventArgs e)
        {
            if (Xamarin.Forms.Application.Current.MainPage is Shell shell)
                await shell.Navigation.PopToRootAsync();
        }

        /// <summary>
        /// ManualEntryCommand only moves focus to the search entry; the search itself runs through
        /// the view model.
        /// </summary>
        private void OnManualEntry()
        {
            searchEntry.Focus();
        }

        private void ShowMenu(object sender, EventArgs e)
        {
            if (Xamarin.Forms.Application.Current.MainPage is Shell shell)
                shell.FlyoutIsPresented = true;
        }
    }
}
