/*
 * Lets the user log in online, log in offline, pick a stored profile to log in offline with, or
 * delete a stored profile. Load fills UserProfiles from IUserProfileService. Each command runs its
 * work through ILoginService with IsBusy raised around the await. On success it raises
 * LoginCompleted with the matching LoginType. Online and profile logins then navigate back; plain
 * offline login does not. Deleting asks for confirmation, removes the profile through the service,
 * drops the local database for its tenant and authentication provider, and removes the entry from
 * the bound list.
 */
namespace PribeVio.TESSALink.ViewModels.UserProfiles
{
    using PribeVio.Ignite;
    using PribeVio.TESSALink.ViewModels.Login;
    using PribeVio.TESSALink.ViewModels.Services;
    using PribeVio.TESSALink.ViewModels.Services.Translations;
    using Ignite.ViewModels;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class UserProfileViewModel : ViewModel, IUserProfileViewModel
    {
        private readonly IAlertService _alertService;
        private readonly IDeletableDatabase _deletableDatabase;
        private readonly ILoginService _loginService;
        private readonly INavigationService _navigationService;
        private readonly ITranslationService _translationService;
        private readonly IUserProfileService _userProfileService;
        private bool isBusy;
        private ObservableCollection<UserProfile> userProfiles;

        /// <summary>
        /// Events start with an empty handler, so Invoke works even when no one has subscribed.
        /// </summary>
        public event Action<LoginType> LoginCompleted = (e) => { };

        public event Action LoginOnline = () => { };

        public event Action<UserProfile> UserProfileSelected = (e) => { };

        /// <summary>
        /// The base view model gets a new CurrentUser, not one passed in, because no user is logged
        /// in on this screen yet.
        /// </summary>
        public UserProfileViewModel(
            INavigationService navigationService
            , IDeletableDatabase deletedDatabase
            , ILoginService loginService
            , IAlertService alertService
            , ITranslationService translationService
            , IUserProfileService userProfileService
        ) : base(new CurrentUser())
        {
            // Any null dependency throws TESSALinkException carrying the parameter name.
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _deletableDatabase = deletedDatabase ?? throw new TESSALinkException(nameof(deletedDatabase));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _loginService = loginService ?? throw new TESSALinkException(nameof(loginService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));
            _userProfileService = userProfileService ?? throw new TESSALinkException(nameof(userProfileService));

            LoginOnlineCommand = new RelayCommand(OnLoginOnline);
            LoginOfflineCommand = new RelayCommand(OnLoginOffline);
            SelectUserProfileCommand = new RelayCommand<UserProfile>(OnSelectUserProfile);
            DeleteUserProfileCommand = new RelayCommand<UserProfile>(OnDeleteUserProfile);
        }

        public RelayCommand<UserProfile> DeleteUserProfileCommand { get; set; }

        public bool IsBusy { get => isBusy; set => SetProperty(ref isBusy, value); }

        public RelayCommand LoginOfflineCommand { get; set; }

        public RelayCommand LoginOnlineCommand { get; set; }

        public RelayCommand<UserProfile> SelectUserProfileCommand { get; set; }

        public ObservableCollection<UserProfile> UserProfiles { get => userProfiles; set => SetProperty(ref userProfiles, value); }

        public override void Load()
        {
            UserProfile[] userProfiles = _userProfileService.GetProfiles();

            // A null or empty result leaves UserProfiles unchanged, so it stays null if nothing
            // was loaded before.
            if(userProfiles != null && userProfiles.Any())
            {
                UserProfiles = new ObservableCollection<UserProfile>(userProfiles);
            }
        }

        private async void OnDeleteUserProfile(UserProfile userProfile)
        {
            if(await _alertService.ShowYesNoQuestion(_translationService.Translate("Areyousureyouwanttodeletethisentry")))
            {
                // A null result means the service deleted nothing, so the database and list are
                // left alone.
                var deletedProfile = await _userProfileService.DeleteUserProfile(userProfile);

                if(deletedProfile != null)
                {
                    // With no tenant on the profile, a null tenant id is passed.
                    _deletableDatabase.DeleteDatabase(deletedProfile.Tenant?.Id, deletedProfile.AuthenticationProviderId);
                    // Matching is by file name because the returned profile need not be the same
                    // instance as the list entry; First throws InvalidOperationException if no
                    // entry matches.
                    UserProfiles.Remove(UserProfiles.First(n => n.UserProfileFileName == deletedProfile.UserProfileFileName));
                }
            }
        }

        private async void OnLoginOffline()
        {
            IsBusy = true;
            var isSuccessfull = await _loginService.OfflineLogin();
            IsBusy = false;

            if(isSuccessfull)
            {
                // OfflineAndSync is reported and the screen stays open, unlike the other two
                // logins, which navigate back.
                LoginCompleted.Invoke(LoginType.OfflineAndSync);
            }
        }

        private async void OnLoginOnline()
        {
            IsBusy = true;
            var isSuccessfull = await _loginService.OnlineLogin();
            IsBusy = false;

            if(isSuccessfull)
            {
                // Subscribers are told about the login before the page is popped.
                LoginCompleted.Invoke(LoginType.Online);
                await _navigationService.GoBack();
            }
        }
        private async void OnSelectUserProfile(UserProfile userProfile)
        {
            IsBusy = true;
            // The chosen profile is passed, so the offline login uses that stored profile's
            // credentials.
            var isSuccessful = await _loginService.OfflineLogin(userProfile);
            IsBusy = false;

            if(isSuccessful)
            {
                LoginCompleted.Invoke(LoginType.Offline);
                await _navigationService.GoBack();
            }
        }
    }
}
