/*
 * Drives the app's login, either online through the Auth0 service or offline against a
 * PIN-protected profile saved on the device. Online login shows the Auth0 page. When the account
 * has several identities it then shows an identity picker, looks the user up through the user
 * domain service and ends with the EULA page. The Auth0 result is kept in LoginResult for the
 * profile save and for callers. Each page (PIN, confirm PIN, EULA, identity picker) is shown
 * modally and awaited through a TaskCompletionSource that an event of its view model completes.
 * Saved profiles are read and written through the profile service, and each profile's encrypted
 * user file sits in the profiles folder under the application base directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IdentityModel.OidcClient;
using PribeVio.Ignite.Security;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Users;
using PribeVio.TESSALink.ViewModels.Login;
using PribeVio.TESSALink.ViewModels.Services.Translations;
using PribeVio.TESSALink.ViewModels.Settings;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.ViewModels.Services
{
    /// <summary>
    /// Updates the shared current user in place by casting it to CurrentUser, so a different
    /// ICurrentUser implementation makes those casts throw.
    /// </summary>
    public class LoginService2 : ILoginService
    {
        #region Instance Variables

        // injected
        private readonly IApplicationInformation _applicationInformation;
        private readonly IApplicationManager _applicationManager;
        private readonly IAuth0Service _auth0Service;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly ICurrentUser _currentUser;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IEulaViewModel _eulaViewModel;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly IIdentitySelectorViewModel _identitySelectorViewModel;
        private readonly INavigationService _navigationService;
        private readonly IPinViewModel _pinViewModel;
        /// <summary>
        /// Folder holding one encrypted user file per saved profile, built as the "profiles"
        /// subfolder of the application base directory, the same path the profile service writes
        /// user files to.
        /// </summary>
        private readonly string _profilesDirectoryName;
        private readonly ITranslationService _translationService;
        private readonly IUserProfileService _userProfileService;
        #endregion

        #region Events

        public event Action LoggingIn;
        public event Action LoginComplete;
        #endregion

        #region Properties

        /// <summary>
        /// Result of the last Auth0 login, set by OnlineLogin even when that login fails;
        /// OfflineLogin() passes it to the profile save and LoginOnline returns it.
        /// </summary>
        public LoginResult LoginResult { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Every dependency is required: a null argument throws a TESSALinkException carrying the
        /// parameter name.
        /// </summary>
        public LoginService2(IApplicationInformation applicationInformation, IApplicationManager applicationManager, 
            IAuth0Service auth0Service, IExceptionHandlerService exceptionHandlerService, IEulaViewModel eulaViewModel,
            IIdentitySelectorViewModel identitySelectorViewModel, INavigationService navigationService, IPinViewModel pinViewModel, ICurrentUser currentUser, 
            ITranslationService translationService, ICurrentSessionService currentSessionService, 
            IUserProfileService userProfileService, IDomainServiceProxy domainServiceProxy)
        {
            _applicationInformation = applicationInformation ?? throw new TESSALinkException("applicationInformation");
            _applicationManager = applicationManager ?? throw new TESSALinkException("applicationManager");
            _auth0Service = auth0Service ?? throw new TESSALinkException("auth0Service");
            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException("exceptionHandlerService");
            _eulaViewModel = eulaViewModel ?? throw new TESSALinkException("eulaViewModel");
            _identitySelectorViewModel = identitySelectorViewModel ?? throw new TESSALinkException("identitySelectorViewModel");
            _navigationService = navigationService ?? throw new TESSALinkException("navigationService");
            _pinViewModel = pinViewModel ?? throw new TESSALinkException("pinViewModel");
            _currentUser = currentUser ?? throw new TESSALinkException("currentUser");
            _translationService = translationService ?? throw new TESSALinkException("translationService");
            _currentSessionService = currentSessionService ?? throw new TESSALinkException("currentSessionService");
            _userProfileService = userProfileService ?? throw new TESSALinkException("userProfileService");
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException("domainServiceProxy");

            // The path is fixed here, so a later change of the base directory is not picked up by
            // this instance.
            var baseDirectory = _applicationManager.ApplicationBaseDirectory;
            _profilesDirectoryName = Path.Combine(baseDirectory, "profiles");
        }
        #endregion

        #region Methods

        public void AddSynchronizedTenants(string authenticationProviderId, params string[] synchronizedTenants)
        {
            // Every saved profile of this identity records the tenants, each once.
            foreach (var userProfile in (_userProfileService.GetProfiles() ?? new UserProfiles.UserProfile[0]).Where(x => x.AuthenticationProviderId == authenticationProviderId))
            {
                // Union drops duplicates, for example stored {a, b} plus new {b, c} gives {a, b,
                // c}; a null on either side counts as empty.
                userProfile.SynchronizedTenants = (userProfile.SynchronizedTenants ?? new string[0]).Union(synchronizedTenants ?? new string[0]).ToArray();
                // Blocks until each save ends, and each save rereads and rewrites the whole
                // profiles file; with no profiles file or no matching profile nothing is written.
                _userProfileService.SaveLocalUserProfile(userProfile).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// An offline login needs a saved profile.
        /// </summary>
        public bool CanLoginOffline()
        {
            // The null-conditional makes a missing profiles file, which yields null, count as
            // having no profile.
            return _userProfileService.GetProfiles()?.Any() == true;
        }

        /// <summary>
        /// With internet the online login runs; without it the caller is told to try a saved profile,
        /// or that no login is possible when there is none.
        /// </summary>
        public async Task<LoginAttempt> Login()
        {
            // HasInternet alone picks the path; a failed online login returns Fail and is not
            // followed by an offline attempt.
            if (_applicationManager.HasInternet)
                return await OnlineLogin() ? LoginAttempt.Success : LoginAttempt.Fail;

            return CanLoginOffline() ? LoginAttempt.TryOffline : LoginAttempt.Fail;
        }

        /// <summary>
        /// Offline login with the saved profile of the given user: without one the user has to log
        /// in online first; a wrong PIN asks for it again.
        /// </summary>
        public async Task<LoginAttempt> LoginOffline(ICurrentUser currentUser)
        {
            // A null user passes null ids; GetProfile returns null for an empty provider id, which
            // leads to TryOnline.
            var userProfile = _userProfileService.GetProfile(currentUser?.TenantId, currentUser?.AuthenticationProviderId);
            if (userProfile == null)
                return LoginAttempt.TryOnline;

            // Any false from OfflineLogin is reported as RetryPin, including a declined EULA or an
            // error the handler caught.
            return await OfflineLogin(userProfile) ? LoginAttempt.Success : LoginAttempt.RetryPin;
        }

        /// <summary>
        /// Runs the online login again (e.g. after the token expired) and returns its result, which
        /// holds the new tokens; null when the login failed or was declined.
        /// </summary>
        public async Task<LoginResult> LoginOnline()
        {
            return await OnlineLogin() ? LoginResult : null;
        }

        /// <summary>
        /// Sets up offline access while online: after a successful online login the user picks a
        /// PIN, must enter it again to confirm it, and the profile is saved with that PIN.
        /// </summary>
        public async Task<bool> OfflineLogin()
        {
            _currentSessionService.SetUseConnectedServices(true);

            var authenticationResult = await OnlineLogin();
            if (!authenticationResult)
                return false;

            var pin = await ShowPinPage();
            // An empty entry shows the PIN page again, so the loop only exits with a non-empty
            // PIN.
            while (string.IsNullOrEmpty(pin))
            {
                pin = await ShowPinPage();
            }

            authenticationResult = await ShowConfirmPinPage(pin);
            // A mismatch shows the confirm page again for the same first PIN; choosing a new PIN
            // is not offered from here.
            while (authenticationResult == false)
            {
                authenticationResult = await ShowConfirmPinPage(pin);
            }

            // Creates or updates the profile for the current user's provider id and tenant, with
            // LoginResult and the PIN; its result is returned as is.
            authenticationResult = await _userProfileService.SaveUserProfile(_currentUser, LoginResult, pin);

            return authenticationResult;
        }

        public async Task<bool> OfflineLogin(UserProfiles.UserProfile userProfile)
        {
            try
            {
                // Connected services are turned off before anything else, so they stay off even
                // when this login then fails.
                _currentSessionService.SetUseConnectedServices(false);

                if (userProfile == null)
                    return false;

                // A profile with no agreement, or one that was not accepted, must go through the
                // EULA; declining it ends the login.
                if (HasToAcceptEula(userProfile))
                {
                    var eulaResult = await ShowEulaPage();
                    if (eulaResult == false)
                        return false;

                    // This sets the acceptance on the profile object in memory; this method saves
                    // it only through the legacy update below, which runs when the profile has no
                    // tenant.
                    userProfile.EulaAgreement = new EulaAgreement
                    {
                        BuildVersion = _applicationInformation.Build,
                        HasAcceptedEula = true
                    };
                }

                var pin = await ShowPinPage();
                // The entry is compared as plain text with the PIN stored in the profile; an empty
                // entry always fails.
                if (!string.IsNullOrEmpty(pin) && userProfile.Pin == pin)
                {
                    // The user file named by the profile is read, decrypted and deserialized, and
                    // its values are copied onto the shared current user.
                    var savedUserString = File.ReadAllText(Path.Combine(_profilesDirectoryName, userProfile.UserProfileFileName));
                    var savedUser = JsonConvert.DeserializeObject<CurrentUser>(EncryptionHelper.DecryptString(savedUserString));
                    ((CurrentUser)_currentUser).Update(savedUser);

                    // A profile saved without a tenant gets one from its user file, and its sync
                    // database folder is renamed to match.
                    if (userProfile.Tenant == null)
                        await _userProfileService.UpdateLegacyProfile(userProfile);

                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                // Any exception, such as a missing user file, goes to the handler and ends as a
                // failed login.
                await _exceptionHandlerService.HandleError(e);
                return false;
            }
        }

        public async Task<bool> OnlineLogin()
        {
            try
            {
                _currentSessionService.SetUseConnectedServices(true);

                // Stored before the check, so a failed login still replaces the previous
                // LoginResult.
                LoginResult = await _auth0Service.ShowAuth0Login();
                if (LoginResult == null || LoginResult.IsError)
                    return false;

                // May set TenantId, IsGovUser and Scopes on the current user from the chosen
                // identity; the returned value is ignored.
                await ShowIdentitySelector(LoginResult);

                var proxy = _domainServiceProxy.GetServiceProxy<IUserDomainService>(true);
                // Looks the user up by the current user's tenant and provider id; a missing user,
                // or one without a provider user id, fails the login.
                var user = await proxy.GetByAuthenticationProviderUserId(_currentUser.TenantId, _currentUser.AuthenticationProviderId, false);
                if (user == null || string.IsNullOrEmpty(user.AuthenticationProviderUserId))
                    return false;

                ((CurrentUser)_currentUser).Name = user.FirstName + " " + user.LastName;
                ((CurrentUser)_currentUser).TenantName = ((User)user).TenantName;

                // The EULA is shown on every successful online login, and declining it fails the
                // login even though Auth0 succeeded.
                var result = await ShowEulaPage();
                if (result == true) return true;
                return false;
            }
            catch (Exception e)
            {
                await _exceptionHandlerService.HandleError(e);
                return false;
            }
        }

        private bool HasToAcceptEula(UserProfiles.UserProfile userProfile)
        {
            // True when there is no profile, no agreement, or an agreement that was not accepted;
            // the stored build version is not compared.
            if (userProfile == null || userProfile.EulaAgreement == null || !userProfile.EulaAgreement.HasAcceptedEula)
                return true;
            return false;
        }

        private async Task<bool> ShowConfirmPinPage(string originalPin)
        {
            // Completed by the PIN page's event, so the await at the end only finishes once a PIN
            // has been entered.
            var taskCompletionSource = new TaskCompletionSource<bool>();

            // An empty first PIN fails at once and no page is shown.
            if (string.IsNullOrEmpty(originalPin))
            {
                taskCompletionSource.SetResult(false);
            }
            else
            {
                var pinViewModel = _pinViewModel as PinViewModel;
                if (pinViewModel != null)
                {
                    pinViewModel.Title = _translationService.Translate("ConfirmPin");
                    // Hands the first PIN to the page view model before it is shown.
                    pinViewModel.OriginalPin = originalPin;

                    void HandlePinEntered(string pin)
                    {
                        // The handler removes itself before completing, so one page shown twice
                        // cannot call SetResult twice on the same source; the PIN to confirm is
                        // dropped so the next PIN page accepts a new entry.
                        pinViewModel.PinEntered -= HandlePinEntered;
                        pinViewModel.OriginalPin = null;
                        // True only when the two entries are exactly equal strings.
                        taskCompletionSource.SetResult(originalPin == pin);
                    }

                    pinViewModel.PinEntered += HandlePinEntered;

                    await _navigationService.NavigateModalAsync("PinView", pinViewModel);
                }
            }

            return await taskCompletionSource.Task;
        }

        private async Task<bool> ShowEulaPage()
        {
            // Completed by the EULA page's event with the user's choice.
            var taskCompletionSource = new TaskCompletionSource<bool>();

            var eulaViewModel = _eulaViewModel as EulaViewModel;
            if (eulaViewModel != null)
            {
                void HandleEulaCompleted(bool result)
                {
                    // Detaches before completing, so a later EulaCompleted event from the same
                    // view model does not reach this finished source.
                    eulaViewModel.OnEulaCompleted -= HandleEulaCompleted;
                    taskCompletionSource.SetResult(result);
                }

                eulaViewModel.OnEulaCompleted += HandleEulaCompleted;

                // Only the navigation is awaited here; the result arrives when the event fires.
                await _navigationService.NavigateModalAsync("EulaView", eulaViewModel);
            }

            return await taskCompletionSource.Task;
        }

        private async Task<bool> ShowIdentitySelector(LoginResult loginResult)
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();

            // Identities come from a JSON claim among the Auth0 user claims; without that claim
            // the step completes at once and the current user is left unchanged.
            var appMetadata = loginResult.User.Claims.FirstOrDefault(x => x.Type == "https://pribevio-ignite-tessalink:auth0:com/app_metadata");
            if (appMetadata != null)
            {
                var appMetadataValue = JsonConvert.DeserializeObject<ApplicationUserMetadata>(appMetadata.Value);
                // Only more than one identity shows the picker; zero or one completes with true,
                // and no tenant is set here.
                if (appMetadataValue != null && appMetadataValue.UserIdentities != null && appMetadataValue.UserIdentities.Length > 1)
                {
                    var viewModel = _identitySelectorViewModel as IdentitySelectorViewModel;
                    if (viewModel != null)
                    {
                        viewModel.UserIdentities = appMetadataValue.UserIdentities;

                        void HandleIdentitySelectorCompleted(IUser user)
                        {
                            viewModel.OnIdentitySelectorCompleted -= HandleIdentitySelectorCompleted;

                            // A null selection leaves tenant, gov flag and scopes as they were.
                            // With a selection, the flag and scopes come from the first identity
                            // of that tenant, defaulting to false and an empty array.
                            if (user != null)
                            {
                                ((CurrentUser)_currentUser).TenantId = user.TenantId;
                                ((CurrentUser)_currentUser).IsGovUser = appMetadataValue.UserIdentities.FirstOrDefault(n => n.TenantId == user.TenantId)?.IsGovUser ?? false;
                                ((CurrentUser)_currentUser).Scopes = appMetadataValue.UserIdentities.FirstOrDefault(n => n.TenantId == user.TenantId)?.Permissions ?? new string[0];
                            }

                            taskCompletionSource.SetResult(true);
                        }

                        viewModel.OnIdentitySelectorCompleted += HandleIdentitySelectorCompleted;
                        await _navigationService.NavigateModalAsync("IdentitySelectorView", viewModel);
                    }
                }
                else
                {
                    taskCompletionSource.SetResult(true);
                }
            }
            else
            {
                taskCompletionSource.SetResult(true);
            }

            // The result is always true once the task completes.
            return await taskCompletionSource.Task;
        }

        private async Task<string> ShowPinPage()
        {
            var taskCompletionSource = new TaskCompletionSource<string>();

            var pinViewModel = _pinViewModel as PinViewModel;
            if (pinViewModel != null)
            {
                // The title is set back to the "EnterPin" text because the confirm page reuses
                // this view model with another title.
                pinViewModel.Title = _translationService.Translate("EnterPin");

                void HandlePinEntered(string pin)
                {
                    pinViewModel.PinEntered -= HandlePinEntered;
                    // The entered text is returned as is, possibly empty; callers decide whether
                    // to ask again.
                    taskCompletionSource.SetResult(pin);
                }

                pinViewModel.PinEntered += HandlePinEntered;

                await _navigationService.NavigateModalAsync("PinView", pinViewModel);
            }

            return await taskCompletionSource.Task;
        }
        #endregion
    }
}
