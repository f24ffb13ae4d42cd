/*
 * Runs the app's startup and login flow. When the page appears, it applies the saved culture,
 * opens the user profile page and waits for that page's LoginCompleted event. The login type and a
 * tenant setting then decide what comes next: the classic main contents view, a synchronization
 * first, the settings page, or the preview Shell interface. Services arrive through the
 * constructor, while the static App members handle navigation, alerts and switching between
 * connected and offline services. A logout from the classic menu replaces the main page with a new
 * instance of this page, so the same flow starts again.
 */
#region using

using PribeVio.Ignite;
using PribeVio.Ignite.Domain;
using PribeVio.Ignite.Mobile.NFC;
using PribeVio.Ignite.Synchronization.Client;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Bootstrap.Mobile;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Mobile.MainContents;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.Views;
using PribeVio.TESSALink.ViewModels;
using PribeVio.TESSALink.ViewModels.MainContents;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;
using PribeVio.TESSALink.ViewModels.Settings;
using SettingsViewModel = PribeVio.TESSALink.ViewModels.Settings.SettingsViewModel;
using PribeVio.TESSALink.ViewModels.UserProfiles;
using PribeVio.TESSALink.ViewModels.Login;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PribeVio.Ignite.Mobile.Barcode;
using PribeVio.Ignite.Services.Maps;

#endregion

namespace PribeVio.TESSALink.Mobile
{
    /// <summary>
    /// The main content page of the TESSALink.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainContentPage : ContentPage
    {
        #region Instance Fields

        private readonly IApplicationManager _applicationManager;
        private readonly IBusyViewModel _busyViewModel;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly ICurrentUser _currentUser;
        private readonly ILoginService _loginService;
        private readonly IMainContentsViewModel _mainContentsViewModel;
        private readonly IMainWindowViewModel _mainWindowViewModel;
        private readonly IServiceProvider _serviceProvider;
        private readonly ISettingsViewModel _settingsViewModel;
        private readonly ISynchronizeViewModel _synchronizeViewModel;
        private readonly ITranslationService _translationService;
        private readonly IUserProfileService _userProfileService;
        private readonly IUserProfileViewModel _userProfileViewModel;
        /// <summary>
        /// Unlike the other fields, this one is not injected directly; the constructor takes it
        /// from the domain service proxy.
        /// </summary>
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;

        #endregion

        #region Action Methods

        /// <summary>
        /// Reads the stored user preferences and switches the translation culture. Nothing changes
        /// when no preferences exist. Any exception is ignored, so the translations already loaded
        /// stay in use.
        /// </summary>
        private async Task LoadCulture(bool firstLoad = false)
        {
            try
            {
                var userPreferences = await _userPreferencesDomainService.GetPreferences();

                if (userPreferences != null)
                {
                    // The stored value "us" is mapped to "en-US"; any other value is used
                    // unchanged as the culture name. For example, a stored "de-DE" becomes
                    // LocalCulture "de-DE".
                    if (userPreferences.Culture == "us")
                        App.TranslationService.LocalCulture = "en-US";
                    else
                        App.TranslationService.LocalCulture = userPreferences.Culture;

                    // The translation file is reloaded only after LocalCulture is set, so it is
                    // loaded for the new culture.
                    App.TranslationService.LoadTranslationFile();
                }
            }
            catch
            {
            }
        }

        private void NavigateToPreviewUISyncView(bool autoStartSync = false)
        {
            // Make sure connected services are not used
            App.CurrentSessionService.SetUseConnectedServices(false);

            // Have to update preview smartnavigator mode so the correct views are first registered and used
            Preferences.Set("uiPreview", true);
            // The views are registered again in preview mode before any navigation, so "SyncView"
            // and SyncOptionsView resolve to the preview registrations.
            App.RegisterViews(true);

            // Streamline sync approach after login either by directly auto starting sync or showing sync options and letting user click the delta button
            Device.BeginInvokeOnMainThread(async () =>
            {
                // With autoStartSync, the sync view opens modally and then starts loading with the
                // user's preferences. Without it, the sync options page becomes the new root and
                // the user starts the sync from there.
                if (autoStartSync)
                {
                    var userPreferences = await _userPreferencesDomainService.GetPreferences();

                    var syncVm = App.ServiceProvider.GetRequiredService<SyncViewModel>();
                    await App.NavigationService.NavigateModalAsync("SyncView", syncVm, false);
                    await syncVm.Load(userPreferences, false);
                }
                else
                {
                    // set sync options view to root and initialize it's viewmodel.  Solves the issue on prompting for export location when switching between sync options and the unified UI
                    var syncOptions = ApplicationInitializer.Initialize<SyncOptionsView>();

                    // The root is replaced only when the view's binding context is a
                    // SyncOptionsViewModel; in any other case nothing happens on screen.
                    if (syncOptions.BindingContext != null)
                    {
                        var vm = syncOptions.BindingContext as SyncOptionsViewModel;

                        if (vm != null)
                        {
                            // Wrapping the page in a new NavigationPage discards the previous
                            // navigation stack, so the sync options page is the only page left.
                            var navPage = new NavigationPage(syncOptions);
                            Application.Current.MainPage = navPage;

                            await vm.Load();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Turns the settings page's Completed event into an awaitable result. The task ends only
        /// when the settings view model raises Completed, with true or false as given by that
        /// event. The injected settings view model is cast to the concrete SettingsViewModel.
        /// </summary>
        private async Task<bool> ShowSettings()
        {
            var taskSettings = new TaskCompletionSource<bool>();

            var settingsViewModel = _settingsViewModel as SettingsViewModel;
            settingsViewModel.SynchronizeMetadata = true;

            settingsViewModel.Completed += (bool completed) =>
            {
                // TrySetResult, unlike SetResult, does not throw if Completed is raised more than
                // once; the first value wins.
                taskSettings.TrySetResult(completed);
            };

            await App.NavigationService.NavigateModalAsync("SettingsView", settingsViewModel);

            return await taskSettings.Task;
        }

        /// <summary>
        /// Runs on every Appearing until a login completes (the page appears again when the
        /// profile page closes), and async void lets exceptions surface on the synchronization
        /// context.
        /// </summary>
        private async void Start(object sender, EventArgs e)
        {
            // The culture is applied before the profile page opens, so that page is shown in the
            // saved language.
            await LoadCulture(true);

            var userProfileViewModel = _userProfileViewModel as UserProfileViewModel;

            if (userProfileViewModel != null)
            {
                // Handles one completed login. It is a local async void function so it can be
                // attached to and detached from LoginCompleted by name.
                async void OnLoginCompleted(LoginType loginType)
                {
                    _applicationManager.LoginType = loginType;
                    // Unsubscribe first so a second LoginCompleted does not run this flow again
                    // while it is still awaiting, nor the closing profile page start another login.
                    userProfileViewModel.LoginCompleted -= OnLoginCompleted;
                    Appearing -= Start;

                    // The tenant is read through a proxy picked by the current connected-services
                    // setting.
                    var tenant = await App.DomainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices()).GetById(_currentUser.TenantId);

                    // Check tenant setting to use new UI design
                    var useOnlyNewMobileUI = tenant?.Settings != null && tenant.Settings.UseOnlyNewMobileUI;

                    // The culture is loaded again after login, so it follows the preferences as
                    // read at this point.
                    await LoadCulture();

                    // In an offline login with sync and the classic UI, the settings page must
                    // finish with true before the flow continues.
                    if (loginType == LoginType.OfflineAndSync)
                    {
                        if (useOnlyNewMobileUI)
                        {
                            NavigateToPreviewUISyncView(false);
                            return;
                        }
                        else
                        {
                            // If settings end with false, the login is undone: the login type is
                            // reset, the current user's stored profile is deleted, and the handler
                            // is attached again so the profile page can start another login.
                            var showSettings = await ShowSettings();

                            if (!showSettings)
                            {
                                _applicationManager.LoginType = LoginType.None;

                                var userProfile = _userProfileService.GetProfile(_currentUser.TenantId, _currentUser.AuthenticationProviderId);
                                await _userProfileService.DeleteUserProfile(userProfile);

                                userProfileViewModel.LoginCompleted += OnLoginCompleted;

                                return;
                            }
                        }
                    }

                    // The current view model is set before the view is built. Both casts require
                    // the concrete MainContentsViewModel type.
                    _mainWindowViewModel.CurrentViewModel = (MainContentsViewModel)_mainContentsViewModel;

                    // GetService returns null when no NFC reader service is registered, so the
                    // view may get a null NfcReaderService.
                    var mainContentsView = new MainContentsView
                    {
                        BindingContext = _mainWindowViewModel.MainContentsViewModel,
                        NfcReaderService = (INfcReaderService)_serviceProvider.GetService(typeof(INfcReaderService))
                    };

                    NavigationPage.SetHasNavigationBar(mainContentsView, false);
                    NavigationPage.SetHasBackButton(mainContentsView, true);

                    // The main page is replaced on the UI thread, and the flow waits for that to
                    // finish before it starts synchronizing.
                    await Device.InvokeOnMainThreadAsync(() => { Application.Current.MainPage = mainContentsView; });

                    var shouldLoadHome = true;

                    switch (loginType)
                    {
                        // An offline login starts a sync automatically only while the stored
                        // profile's last synchronization is not Completed. For example, a first
                        // login on the device or an interrupted sync triggers it; a finished one
                        // skips straight to offline mode.
                        case LoginType.Offline:
                            // Automatically trigger sync upon first time login only
                            if (_userProfileService.GetProfile(_currentUser.TenantId, _currentUser.AuthenticationProviderId).SynchronizationCurrentOperation != SynchronizationCurrentOperation.Completed)
                            {
                                if (useOnlyNewMobileUI)
                                {
                                    NavigateToPreviewUISyncView(true);
                                    return;
                                }

                                App.CurrentSessionService.SetUseConnectedServices(true);

                                try
                                {
                                    await _synchronizeViewModel.Synchronize();
                                }
                                catch
                                {
                                    // Prompt to sync upon login that something failed
                                    shouldLoadHome = false;
                                    // On a failed sync, the home view is not loaded. The error is
                                    // shown and the profile page is opened again.
                                    await App.AlertService.ShowError(_translationService.Translate("AnErrorOcurredWhileResumingYourLastFailedSynchronization"));
                                    await App.NavigationService.NavigateModalAsync("UserProfileView", userProfileViewModel);
                                }
                            }

                            App.CurrentSessionService.SetUseConnectedServices(false);
                            _applicationManager.LoginType = LoginType.Offline;
                            break;
                        case LoginType.OfflineAndSync:
                            // The settings already confirmed by ShowSettings are used here. After
                            // the sync, the session continues as a plain offline login.
                            await _synchronizeViewModel.Synchronize();

                            App.CurrentSessionService.SetUseConnectedServices(false);
                            _applicationManager.LoginType = LoginType.Offline;
                            break;
                        // Only an online login leaves connected services on for the rest of the
                        // session.
                        case LoginType.Online:
                            App.CurrentSessionService.SetUseConnectedServices(true);
                            _applicationManager.LoginType = LoginType.Online;
                            break;
                    }

                    // Goes one navigation step back once the login-type handling is done, then
                    // decides whether the home view is loaded.
                    await App.NavigationService.GoBack();

                    if (shouldLoadHome)
                    {
                        // With the tenant's new-UI setting, the Shell interface replaces the
                        // classic view that was just shown.
                        if (useOnlyNewMobileUI)
                        {
                            SwitchToPreviewUI();
                            return;
                        }

                        // Dependent records are loaded before navigating home, so the home view
                        // opens with that data in place.
                        await _mainContentsViewModel.LoadDependentRecords();

                        ((MainContentsViewModel)_mainContentsViewModel).NavigateToHome();
                    }
                }

                // The handler is attached before the profile page opens, so a login cannot
                // complete without being handled.
                userProfileViewModel.LoginCompleted += OnLoginCompleted;

                await App.NavigationService.NavigateModalAsync("UserProfileView", userProfileViewModel);
            }
        }

        /// <summary>
        /// Logout from the classic menu: the current user is cleared, the views are registered
        /// again so the next session starts fresh, and a new start page opens the profiles page.
        /// </summary>
        private void OnLogoutRequested()
        {
            // This instance stops listening before it is replaced. The new page attaches its own
            // handler in its constructor.
            _mainWindowViewModel.LogoutRequested -= OnLogoutRequested;
            ((PribeVio.TESSALink.ViewModels.CurrentUser)_currentUser).Clear();
            // Views are registered in classic mode, the counterpart of the preview registration
            // used by the Shell paths.
            App.RegisterViews(false);
            // The new start page is built through ApplicationInitializer and set on the UI thread.
            // Its Appearing event starts the login flow again.
            Device.BeginInvokeOnMainThread(() => Application.Current.MainPage = ApplicationInitializer.Initialize<MainContentPage>());
        }

        /// <summary>
        /// Persists the preview flag, registers the preview views, and then makes the ShellView
        /// from the service provider the app's main page.
        /// </summary>
        private void SwitchToPreviewUI()
        {
            // Have to update preview smartnavigator mode so the correct views are first registered and used
            Preferences.Set("uiPreview", true);
            App.RegisterViews(true);

            // Use DI to instantiate ShellView
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The Shell page is created only after RegisterViews(true), so it is built against
                // the preview registrations.
                var mainContentsView = App.ServiceProvider.GetRequiredService<ShellView>();

                Shell.SetForegroundColor(mainContentsView, Color.FromHex("#0C61A1"));
                Shell.SetTitleColor(mainContentsView, Color.FromHex("#0C61A1"));
                Shell.SetBackgroundColor(mainContentsView, Color.White);

                Application.Current.MainPage = mainContentsView;
            });
        }

        #endregion

        #region Constructors

        /// <summary>                                                                        
        /// Initializes a new instance of the <see cref="MainContentPage"/> class.
        /// </summary>
        /// <param name="applicationManager">The application manager.</param>
        /// <param name="busyViewModel">The busy view model.</param>
        /// <param name="currentSessionService">The current session service.</param>
        /// <param name="domainServiceProxy">
        /// An instance of an <see cref="IDomainServiceProxy"/> to be used by this instance.
        /// </param>
        /// <param name="mainWindowViewModel">The main window view model.</param>
        /// <param name="mainContentsViewModel">The main contents view model.</param>
        /// <param name="loginService">The login service.</param>
        /// <param name="currentUser">The current user.</param>
        /// <param name="translationService">Translation Service</param>
        /// <param name="serviceProvider">IoC resolver.</param>
        /// <param name="synchronizeViewModel">Synchronize view model.</param>
        /// <param name="userProfileViewModel">User Profile ViewModel.</param>
        /// <param name="settingsViewModel">The settings view model.</param>
        /// <param name="userProfileService">The user profile service.</param>
        /// <param name="branchService">The branch service.</param>
        public MainContentPage(
            IApplicationManager applicationManager,
            IBusyViewModel busyViewModel,
            ICurrentSessionService currentSessionService,
            IDomainServiceProxy domainServiceProxy,
            IMainWindowViewModel mainWindowViewModel,
            IMainContentsViewModel mainContentsViewModel,
            ILoginService loginService,
            ICurrentUser currentUser,
            ITranslationService translationService,
            IServiceProvider serviceProvider,
            ISynchronizeViewModel synchronizeViewModel,
            IUserProfileViewModel userProfileViewModel,
            ISettingsViewModel settingsViewModel,
            IUserProfileService userProfileService,
            IBranchService branchService)
        {
            // Component initialization
            InitializeComponent();
            // This page is only a launcher, so it shows no navigation bar of its own.
            NavigationPage.SetHasNavigationBar(this, false);

            // Dependency checks and initialization
            _applicationManager = applicationManager ?? throw new TESSALinkException("applicationManager");
            // The session service is stored as given. It is also needed a few lines below to pick
            // the user preferences proxy.
            _currentSessionService = currentSessionService;
            _busyViewModel = busyViewModel ?? throw new TESSALinkException("busyViewModel");
            _loginService = loginService ?? throw new TESSALinkException("loginService");
            // The translation service must be a TranslationService; any other implementation makes
            // the constructor throw.
            _translationService = translationService as TranslationService ?? throw new TESSALinkException("translationService");
            _currentUser = currentUser ?? throw new TESSALinkException("currentUser");
            _synchronizeViewModel = synchronizeViewModel ?? throw new TESSALinkException("synchronizeViewModel");
            _userProfileViewModel = userProfileViewModel ?? throw new TESSALinkException("userProfileViewModel");
            _settingsViewModel = settingsViewModel ?? throw new TESSALinkException("settingsViewModel");
            _mainContentsViewModel = mainContentsViewModel ?? throw new TESSALinkException("mainContentsViewModel");
            _serviceProvider = serviceProvider ?? throw new TESSALinkException("serviceProvider");
            _userProfileService = userProfileService ?? throw new TESSALinkException("userProfileService");
            // This proxy is picked once, with the connected-services setting as it stands when the
            // page is constructed.
            _userPreferencesDomainService = domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>(currentSessionService.GetUseConnectedServices());

            _mainWindowViewModel = mainWindowViewModel ?? throw new IgniteException("mainWindowViewModel");
            // The main window view model is the page's binding context, and its LogoutRequested
            // event leads to OnLogoutRequested.
            BindingContext = _mainWindowViewModel;
            _mainWindowViewModel.LogoutRequested += OnLogoutRequested;

            // The injected proxy and branch service are published on App. The login handler reads
            // App.DomainServiceProxy to fetch the tenant.
            App.DomainServiceProxy = domainServiceProxy;

            App.BranchService = branchService;

            // Component events
            Appearing += Start;
        }

        #endregion
    }
}
