/*
 * Runs the sign-in screens: choosing online or offline mode, username and password login, and PIN
 * entry, plus the side menu. LoginOptionsViewModel sets whether the session uses connected
 * services and opens LoginView, passing a LoginViewModelMessage that LoginViewModel.Load reads.
 * LoginViewModel.Login signs in, fills the injected ICurrentUser from the returned claims and then
 * opens the identity selector, PinView for a new offline profile, or ShellView. PinViewModel
 * checks the PIN, loads a saved profile into that same ICurrentUser, saves it and probes the
 * tenant service. An expired token sends the user back to LoginView with a RefreshTokenAction,
 * which stores the new token and then opens SyncOptionsView.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using PribeVio.Ignite;
using PribeVio.Ignite.Security;
using PribeVio.Ignite.Synchronization.Client;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Bootstrap.Mobile;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.UserProfiles;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using CurrentUser = PribeVio.TESSALink.ViewModels.CurrentUser;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class LoginOptionsViewModel : ValidatableBindableObject, IViewModel
    {
        private readonly ICurrentSessionService _currentSessionService;
        private readonly INetworkService _networkService;
        private readonly IUserProfileService _userProfileService;
        private string _currentConnectionQuality;
        private string _currentConnectionSpeed;
        private bool _useOfflineMode;
        private bool _useOnlineLineMode;

        public LoginOptionsViewModel(ICurrentSessionService currentSessionService, INetworkService networkService, IUserProfileService userProfileService)
        {
            _currentSessionService = currentSessionService;
            _networkService = networkService;
            _userProfileService = userProfileService;

            CheckInternetConnectionCommand = new RelayCommandAsync(OnCheckInternetConnection);
            LoginCommand = new RelayCommandAsync(OnLogin);
            OfflineLoginCommand = new RelayCommandAsync(OnOfflineLogin);

            // The online option starts selected, while _useOfflineMode stays false until the user
            // picks offline.
            _useOnlineLineMode = true;
        }

        public ICommand CheckInternetConnectionCommand { get; set; }

        public string CurrentConnectionQuality
        {
            get => _currentConnectionQuality;
            set => SetProperty(ref _currentConnectionQuality, value);
        }

        public string CurrentConnectionSpeed
        {
            get => _currentConnectionSpeed;
            set => SetProperty(ref _currentConnectionSpeed, value);
        }

        public bool IsValid { get; set; }

        public ICommand LoginCommand { get; set; }

        public ICommand OfflineLoginCommand { get; set; }

        public bool UseOfflineMode
        {
            get => _useOfflineMode;
            // Setting true turns connected services off for the session and opens the profile
            // list, or the create-profile view when there are no profiles. Setting false only
            // stores the value and raises the change; it does not turn connected services back on.
            set
            {
                SetProperty(ref _useOfflineMode, value);
                if (value)
                {
                    _currentSessionService.SetUseConnectedServices(false);

                    // The navigation runs on a thread-pool task, so the setter returns before the
                    // new page is shown.
                    Task.Run(async () =>
                    {
                        // The property pattern sends both a null result and an empty array to
                        // CreateProfileView; for example, two saved profiles go to
                        // UserProfileListView with that array.
                        if (_userProfileService.GetProfiles() is { Length: > 0 } profiles)
                        {
                            await App.BackgroundProcessingService.Navigate<UserProfileListView>(profiles);
                        }
                        else
                        {
                            await App.BackgroundProcessingService.Navigate<CreateProfileView>();
                        }
                    });
                }
            }
        }

        public bool UseOnlineLineMode
        {
            get => _useOnlineLineMode;
            set => SetProperty(ref _useOnlineLineMode, value);
        }

        /// <summary>
        /// Navigation values are ignored here; the view model needs no input.
        /// </summary>
        public async Task Load(params object[] values)
        {
        }

        private async Task OnCheckInternetConnection()
        {
            await App.BackgroundProcessingService.Run(
                async () =>
                {
                    // The quality label comes from the same measured speed, so both properties
                    // describe one measurement; for example, a speed of 12.5 gives "~ 12.5 Mbps".
                    var networkSpeed = await _networkService.CheckConnectionSpeed();
                    CurrentConnectionQuality = _networkService.GetConnectionQuality(networkSpeed);
                    CurrentConnectionSpeed = "~ " + networkSpeed + " Mbps";
                });
        }

        private async Task OnLogin()
        {
            // The default message has OfflineMode false and no RefreshTokenAction, so
            // LoginViewModel.Load sets the title "ONLINE LOGIN" and Login runs the full online
            // flow ending at ShellView.
            _currentSessionService.SetUseConnectedServices(true);
            await App.BackgroundProcessingService.Navigate<LoginView>(new LoginViewModelMessage());
        }

        private async Task OnOfflineLogin()
        {
            // OfflineMode true makes Load set the title "CREATE OFFLINE PROFILE" and makes Login
            // end at PinView for a new profile instead of ShellView.
            _currentSessionService.SetUseConnectedServices(false);

            await App.BackgroundProcessingService.Navigate<LoginView>(new LoginViewModelMessage {OfflineMode = true});
        }
    }

    public partial class LoginView
    {
        public LoginView(LoginViewModel loginViewModel)
        {
            InitializeComponent();
            BindingContext = loginViewModel;

            Appearing += LoginView_Appearing;
        }

        /// <summary>
        /// This constructor leaves BindingContext unset, so bindings have no view model until one
        /// is assigned elsewhere.
        /// </summary>
        public LoginView()
        {
            InitializeComponent();

            Appearing += LoginView_Appearing;
        }

        /// <summary>
        /// Runs on every Appearing, so the username field is focused again each time the page comes
        /// back into view, unlike PinView, which focuses only once.
        /// </summary>
        private void LoginView_Appearing(object sender, EventArgs e)
        {
            usernameEntry.Focus();
        }

        /// <summary>
        /// Only switching off has an effect: it stores false under "uiPreview", registers the views
        /// again with false and replaces the application's main page; switching on does nothing
        /// here.
        /// </summary>
        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            if (!e.Value)
            {
                Preferences.Set("uiPreview", e.Value);

                App.RegisterViews(false);

                // The page swap is queued to the main thread, so it runs after this handler
                // returns rather than while the page holding the switch is still handling its
                // event.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var mainPage = ApplicationInitializer.Initialize<MainContentPage>();
                    Application.Current.MainPage = mainPage;
                });
            }
        }
    }

    public class LoginViewModel : ViewModel, IViewModel
    {
        private readonly IAuth0Service _auth0Service;
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private readonly ICurrentUser _currentUser;
        private readonly IUserDomainService _userDomainService;
        private readonly IUserProfileService _userProfileService;
        private string _password;
        private string _title;
        private bool _useOfflineMode;
        private string _username;

        /// <summary>
        /// Starts empty and is replaced as a whole by Validate, never changed item by item.
        /// </summary>
        private ObservableCollection<IdNameValueObject> _validationErrors = new ObservableCollection<IdNameValueObject>();

        public LoginViewModel(IAuth0Service auth0Service, IBackgroundProcessingService backgroundProcessingService,
            ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy, ICurrentSessionService currentSessionService, IUserProfileService userProfileService)
            : base(currentUser)
        {
            _auth0Service = auth0Service;
            _backgroundProcessingService = backgroundProcessingService;
            _currentUser = currentUser;
            _userProfileService = userProfileService;

            _userDomainService = domainServiceProxy.GetServiceProxy<IUserDomainService>(true);

            ViewLicenseAgreementCommand = new RelayCommandAsync(OnViewLicenseAgreement);
            LoginCommand = new RelayCommandAsync(OnLogin);
        }

        public bool IsValid { get; set; }

        public ICommand LoginCommand { get; set; }

        [Required]
        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        /// <summary>
        /// When set, Login only replaces the stored access token and then calls this action,
        /// instead of rebuilding the user and navigating; PinViewModel passes NavigateToSyncOptions
        /// here.
        /// </summary>
        public Action RefreshTokenAction { get; set; }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public bool UseOfflineMode
        {
            get => _useOfflineMode;
            set => SetProperty(ref _useOfflineMode, value);
        }

        [Required] public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        public ObservableCollection<IdNameValueObject> ValidationErrors
        {
            get => _validationErrors;
            set => SetProperty(ref _validationErrors, value);
        }

        public ICommand ViewLicenseAgreementCommand { get; set; }

        /// <summary>
        /// Only a single LoginViewModelMessage argument is applied; any other shape leaves the
        /// earlier UseOfflineMode and RefreshTokenAction in place, and Title is still chosen from
        /// them.
        /// </summary>
        public async Task Load(params object[] values)
        {
            if (values?.Length == 1 && values[0] is LoginViewModelMessage loginViewModelMessage)
            {
                UseOfflineMode = loginViewModelMessage.OfflineMode;
                RefreshTokenAction = loginViewModelMessage.RefreshTokenAction;
            }

            if (UseOfflineMode)
            {
                Title = "CREATE OFFLINE PROFILE";
            }
            else
            {
                Title = "ONLINE LOGIN";
            }
        }

        /// <summary>
        /// Hides the keyboard first, then returns silently with no alert when either field is empty
        /// or whitespace; otherwise every error ends as an alert, never as an exception.
        /// </summary>
        private async Task Login()
        {
            App.ApplicationManager.HideKeyboard();

            if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password))
            {
                return;
            }

            try
            {
                // Both values are trimmed, so " bob " is sent as "bob", and spaces at either end
                // of a password are dropped as well.
                var loginResult =
                    await _auth0Service.Login(Username.Trim(), Password.Trim());

                // A null result ends the method with no message and no navigation.
                if (loginResult is not null)
                {
                    // When refreshing Auth0 token.
                    if (RefreshTokenAction is not null)
                    {
                        // The token-refresh path looks up the saved profile by the current user's
                        // tenant and provider id and replaces only its AccessToken. It saves the
                        // profile twice, the second time with the profile's own PIN so the PIN
                        // stays unchanged, and then updates the in-memory user.
                        var userProfile = _userProfileService.GetProfile(_currentUser.TenantId,_currentUser.AuthenticationProviderId);

                        userProfile.AccessToken = loginResult.AccessToken;

                        await _userProfileService.SaveLocalUserProfile(userProfile);

                        await _userProfileService.SaveUserProfile(_currentUser, null, userProfile.Pin);

                        _currentUser.AccessToken = loginResult.AccessToken;

                        // GoBack is awaited before RefreshTokenAction runs, so any page the action
                        // opens, such as SyncOptionsView, lands on the page that was under
                        // LoginView.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await _backgroundProcessingService.GoBack();
                            RefreshTokenAction();
                        });

                        return;
                    }

                    var userInfo = await _auth0Service.GetUserInfoAsync(loginResult.AccessToken);

                    // Build must run before the lookup below, because TenantId and
                    // AuthenticationProviderId are read from the current user it fills; the
                    // current user must be a CurrentUser, since a cast to it follows.
                    CurrentUserBuilder.Build(_currentUser as CurrentUser, userInfo.Claims, "browse:desktop-app");

                    var userEntity = await _userDomainService.GetByAuthenticationProviderUserId(
                       _currentUser.TenantId,
                       _currentUser.AuthenticationProviderId);

                    // A missing user, or one without a provider user id, stops login with an
                    // alert, but the current user keeps the claims Build already copied in.
                    if (userEntity is null || string.IsNullOrEmpty(userEntity.AuthenticationProviderUserId))
                    {
                        await App.AlertService.ShowError("User not found on Database. Please contact the support team.");
                        return;
                    }
                    (_currentUser as CurrentUser).TenantName = (userEntity as Model.Users.User).TenantName;

                    // The metadata claim holds JSON. More than one identity, for example two,
                    // opens IdentitySelectorView with the metadata and the offline flag; one
                    // identity, none or a missing claim continues below.
                    var metadata = userInfo.Claims.FirstOrDefault(x => x.Type == "https://pribevio-ignite-tessalink:auth0:com/app_metadata");
                    if (metadata is not null)
                    {
                        var applicationUserMetadata = JsonConvert.DeserializeObject<ApplicationUserMetadata>(metadata.Value);
                        if (applicationUserMetadata is not null && applicationUserMetadata.UserIdentities is { Length: > 1 })
                        {
                            await _backgroundProcessingService.Navigate<IdentitySelectorView>(applicationUserMetadata, UseOfflineMode);
                            return;
                        }
                    }

                    // Offline login goes on to create a new PIN-protected profile; online login
                    // replaces the main page with ShellView.
                    if (UseOfflineMode)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await _backgroundProcessingService.Navigate<PinView>(new PinViewMessage(true));
                        });
                    }
                    else
                    {
                        await _backgroundProcessingService.SwitchMainPage<ShellView>();
                    }
                }
            }
            catch (IgniteException ex)
            {
                // A "Forbidden" message is shown as a credentials error; any other message is
                // shown as it is.
                if (ex.Message == "Forbidden")
                {
                    await App.AlertService.ShowError(
                        "Invalid login and/or password. Please try again.");
                }
                else
                {
                    await App.AlertService.ShowError(ex.Message);
                }
            }
            catch (Exception ex)
            {
                await App.AlertService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Login runs through the background service only when Validate finds no errors.
        /// </summary>
        private async Task OnLogin()
        {
            if (Validate())
            {
                await _backgroundProcessingService.Run(Login);
            }
        }

        private async Task OnViewLicenseAgreement()
        {
            await _backgroundProcessingService.Navigate<LicenseAgreementView>();
        }

        /// <summary>
        /// Reflects over every public property of the runtime type and asks GetErrors for each one.
        /// Only results that are a List&lt;string&gt; are collected. For example, one error on
        /// Username gives a single entry named "Username" holding that message.
        /// </summary>
        private bool Validate()
        {
            var validationErrors = new ObservableCollection<IdNameValueObject>();

            foreach (var prop in GetType().GetProperties())
            {
                var propertyErrors = GetErrors(prop.Name);

                if (propertyErrors != null)
                {
                    var propErrors = propertyErrors as List<string>;

                    if (propErrors != null && propErrors.Any())
                    {
                        foreach (var error in propErrors)
                        {
                            validationErrors.Add(IdNameValueObject.CreateNew(prop.Name, error));
                        }
                    }
                }
            }

            // Assigning a new collection raises the change for ValidationErrors, so the binding
            // picks up the whole new list.
            ValidationErrors = validationErrors;

            return !ValidationErrors.Any();
        }
    }

    /// <summary>
    /// Navigation argument for LoginViewModel.Load; an instance created with defaults means online
    /// login with no token refresh.
    /// </summary>
    public class LoginViewModelMessage
    {
        public bool OfflineMode { get; set; }

        public Action RefreshTokenAction { get; set; }
    }

    public partial class MasterDetailView
    {
        public MasterDetailView(MasterDetailViewModel masterDetailViewModel)
        {
            InitializeComponent();
            BindingContext = masterDetailViewModel;
        }
    }

    public class MasterDetailViewModel : IViewModel
    {
        public bool IsValid { get; }

        public async Task Load(params object[] values)
        {
        }
    }


    public partial class MenuView
    {
        public MenuView()
        {
            InitializeComponent();

            // GetRequiredService throws when MenuViewModel is not registered, rather than leaving
            // BindingContext null.
            BindingContext = ApplicationInitializer.ServiceProvider.GetRequiredService<MenuViewModel>();

            // Subscribes to a static event on App, so this view is notified whenever any page
            // changes its options content.
            App.OnOptionPageChanged += App_OnOptionPageChanged;
        }

        /// <summary>
        /// Clears before adding, so the area holds at most one options page; a null page just
        /// empties it.
        /// </summary>
        private void App_OnOptionPageChanged(ContentView optionsPage)
        {
            pageSpecificOptions.Children.Clear();

            if (optionsPage is not null)
            {
                pageSpecificOptions.Children.Add(optionsPage);
            }
        }
    }

    public class MenuViewModel : DomainObject, IViewModel
    {
        public MenuViewModel() { }

        public bool IsValid { get; set; }

        public async Task Load(params object[] values)
        {

        }
    }

    public partial class PinView
    {
        /// <summary>
        /// Ensures the PIN field is focused only the first time the page appears, not when the user
        /// returns to it.
        /// </summary>
        private bool isFirstLoad = true;

        public PinView(PinViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;

            Appearing += PinView_Appearing;
        }

        /// <summary>
        /// Moves focus to the confirmation field when it is visible; otherwise there is no next
        /// field, so the keyboard is hidden.
        /// </summary>
        private void PINEntry_Unfocused(object sender, FocusEventArgs e)
        {
            if (PINConfirmationEntry.IsVisible)
            {
                PINConfirmationEntry.Focus();
            }
            else
            {
                App.ApplicationManager.HideKeyboard();
            }
        }

        private void PinView_Appearing(object sender, EventArgs e)
        {
            if (isFirstLoad)
            {
                isFirstLoad = false;

                PINEntry.Focus();
            }
        }
    }

    /// <summary>
    /// The two constructors set different members: the bool one leaves UserProfile null, and the
    /// profile one leaves IsNewProfile false, which is what PinViewModel.Validate and OnConfirm
    /// branch on.
    /// </summary>
    public class PinViewMessage
    {
        public PinViewMessage(bool isNewProfile)
        {
            IsNewProfile = isNewProfile;
        }

        public PinViewMessage(UserProfile userProfile)
        {
            UserProfile = userProfile;
        }

        public bool IsNewProfile { get; set; }

        public UserProfile UserProfile { get; set; }
    }

    public class PinViewModel : ValidatableBindableObject, IViewModel
    {
        private readonly ICurrentUser _currentUser;
        private readonly IUserProfileService _userProfileService;
        private bool _isNewProfile;
        private string _pin;
        private string _pinConfirmation;
        /// <summary>
        /// Kept for existing profiles; Load changes it only for a new profile.
        /// </summary>
        private string _title = "ENTER YOUR PIN";

        private ObservableCollection<IdNameValueObject> _validationErrors = new ObservableCollection<IdNameValueObject>();

        public PinViewModel(ICurrentUser currentUser, IUserProfileService userProfileService)
        {
            _currentUser = currentUser;
            _userProfileService = userProfileService;

            CancelCommand = new RelayCommandAsync(OnCancel);
            ConfirmCommand = new RelayCommandAsync(OnConfirm);
            ClearCommand = new RelayCommand(OnClear);
            EnterPinCommand = new RelayCommandAsync(OnEnterPin);
        }

        public ICommand CancelCommand { get; set; }

        public ICommand ClearCommand { get; set; }

        public ICommand ConfirmCommand { get; set; }

        public ICommand EnterPinCommand { get; set; }

        public bool IsNewProfile
        {
            get => _isNewProfile;
            set => SetProperty(ref _isNewProfile, value);
        }

        public bool IsValid { get; set; }

        /// <summary>
        /// Each read returns a new async void delegate, so whoever invokes it cannot await the
        /// navigation; it is passed as LoginViewModelMessage.RefreshTokenAction.
        /// </summary>
        public Action NavigateToSyncOptions => async () =>
        {
            await App.BackgroundProcessingService.Navigate<SyncOptionsView>();
        };

        public string Pin
        {
            get => _pin;
            set => SetProperty(ref _pin, value);
        }

        public string PinConfirmation
        {
            get => _pinConfirmation;
            set => SetProperty(ref _pinConfirmation, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public UserProfile UserProfile { get; private set; }

        public ObservableCollection<IdNameValueObject> ValidationErrors
        {
            get => _validationErrors;
            set => SetProperty(ref _validationErrors, value);
        }

        /// <summary>
        /// Only a single PinViewMessage argument is applied; otherwise IsNewProfile and UserProfile
        /// keep their earlier values.
        /// </summary>
        public async Task Load(params object[] values)
        {
            if (values?.Length == 1 && values[0] is PinViewMessage pinViewMessage)
            {
                IsNewProfile = pinViewMessage.IsNewProfile;
                UserProfile = pinViewMessage.UserProfile;

                if (IsNewProfile)
                {
                    Title = "CREATE OFFLINE PROFILE";
                }
            }
        }

        private async Task OnCancel()
        {
            await App.BackgroundProcessingService.GoBack();
        }

        private void OnClear()
        {
            Pin = null;
            PinConfirmation = null;
        }

        /// <summary>
        /// Validates, then passes two delegates to Run: the first loads and saves data and may set
        /// isTokenExpired, and the second reads that flag and UserProfile to pick the next page.
        /// </summary>
        private async Task OnConfirm()
        {
            bool isTokenExpired = false;

            if (Validate())
            {
                App.ApplicationManager.HideKeyboard();
                await App.BackgroundProcessingService.Run(
                    async () =>
                    {
                        if (!IsNewProfile)
                        {
                            // For an existing profile, reads the encrypted file from the
                            // "profiles" folder under the application base directory, decrypts it
                            // and copies the stored user into the shared current user.
                            var fileContent = File.ReadAllText(
                                Path.Combine(Path.Combine(App.ApplicationManager.ApplicationBaseDirectory, "profiles"),
                                    UserProfile.UserProfileFileName));
                            var user = JsonConvert.DeserializeObject<CurrentUser>(EncryptionHelper.DecryptString(fileContent));

                            (_currentUser as CurrentUser).Update(user);

                            // A profile with no Tenant goes through UpdateLegacyProfile first; the
                            // next line reads UserProfile.Tenant.Name, so that call must leave
                            // Tenant set.
                            if (UserProfile.Tenant == null)
                                await _userProfileService.UpdateLegacyProfile(UserProfile);
                            (_currentUser as CurrentUser).TenantName = UserProfile.Tenant.Name;
                        }

                        // A new profile has a null UserProfile, but the IsNewProfile check
                        // short-circuits before it is read. The profile is saved with the entered
                        // PIN unless an existing profile's synchronization has completed.
                        if (IsNewProfile || UserProfile.SynchronizationCurrentOperation != SynchronizationCurrentOperation.Completed)
                        {
                            await _userProfileService.SaveUserProfile(_currentUser, null, Pin);

                        }
                        // The tenant lookup is a probe: its result is discarded, and only its
                        // failure matters. An "Unauthorized" message sets isTokenExpired and ends
                        // the first delegate early; any other exception is rethrown.
                        if (UserProfile == null || UserProfile.SynchronizationCurrentOperation != SynchronizationCurrentOperation.Completed)
                        {


                            try
                            {
                              _ = await App.DomainServiceProxy.GetServiceProxy<ITenantDomainService>()
                                        .GetById(_currentUser.TenantId);
                            }
                            catch (Exception ex)
                            {
                                if(ex.Message == "Unauthorized")
                                {
                                    isTokenExpired = true;
                                    return;
                                }
                                else
                                {
                                    throw;
                                }                                
                            }                            

                        }
                    },
                    async () =>
                    {
                        // An existing profile with completed synchronization goes straight to
                        // ShellView. An expired token asks the question and, on true, opens
                        // LoginView offline with RefreshTokenAction set to NavigateToSyncOptions;
                        // false leaves the user on this page. Every other case opens
                        // SyncOptionsView.
                        if (UserProfile is not null && UserProfile.SynchronizationCurrentOperation == SynchronizationCurrentOperation.Completed)
                        {
                            await App.BackgroundProcessingService.SwitchMainPage<ShellView>();
                        }
                        else if (isTokenExpired)
                        {
                            if (await App.AlertService.ShowQuestion("Your online login has expired. Do you want procceed and login again to reset the data?", "No",
                                "Yes"))
                            {
                                await App.BackgroundProcessingService.Navigate<LoginView>(
                                    new LoginViewModelMessage {OfflineMode = true, RefreshTokenAction = NavigateToSyncOptions });
                            }
                        }
                        else
                        {
                            await App.BackgroundProcessingService.Navigate<SyncOptionsView>();
                        }
                    });
            }
        }

        /// <summary>
        /// Entering a PIN confirms only for existing profiles; a new profile also needs the
        /// confirmation field, so it waits for ConfirmCommand.
        /// </summary>
        private async Task OnEnterPin()
        {
            if (!IsNewProfile)
            {
                await OnConfirm();
            }
        }

        /// <summary>
        /// Uses ordinal string equality. For example, a new profile with Pin "1234" and an empty
        /// confirmation gets two errors, required and mismatch. For an existing profile, an empty
        /// Pin counts as required and, unless the stored PIN is also empty, as invalid.
        /// </summary>
        private bool Validate()
        {
            var validationErrors = new ObservableCollection<IdNameValueObject>();

            if (string.IsNullOrEmpty(Pin))
            {
                validationErrors.Add(IdNameValueObject.CreateNew("PIN", "This field is required."));
            }

            if (!IsNewProfile)
            {
                if (UserProfile is null ||
                    UserProfile.Pin != Pin)
                {
                    validationErrors.Add(IdNameValueObject.CreateNew("PIN", "Invalid PIN."));
                }
            }
            else
            {
                if (string.IsNullOrEmpty(PinConfirmation))
                {
                    validationErrors.Add(IdNameValueObject.CreateNew("PINConfirmation", "This field is required."));
                }

                if (Pin != PinConfirmation)
                {
                    validationErrors.Add(IdNameValueObject.CreateNew("PINConfirmation",
                        "The Confirmation PIN must be equals the PIN Number."));
                }
            }

            ValidationErrors = validationErrors;

            return !ValidationErrors.Any();
        }
    }
}
