/*
 * Backs the page listing stored user profiles. Load fills Items from a profile array. Choosing a
 * profile opens the PIN view for it, and creating one opens the login view in offline mode.
 * Deleting asks first, removes the profile through the profile service, deletes its local database
 * and drops it from the list, returning to the login options once none are left.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.UserProfiles;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class UserProfileListViewModel : DomainObject, IViewModel
    {
        private readonly IDeletableDatabase _deletableDatabase;
        private readonly IUserProfileService _userProfileService;
        private ObservableCollection<UserProfile> _items;
        private UserProfile _selectedUserProfile;

        public UserProfileListViewModel(IDeletableDatabase deletedDatabase, IUserProfileService userProfileService)
        {
            _deletableDatabase = deletedDatabase;
            _userProfileService = userProfileService;
            CancelCommand = new RelayCommandAsync(OnCancel);
            ConfirmCommand = new RelayCommandAsync(OnConfirm);
            CreateCommand = new RelayCommandAsync(OnCreate);
            DeleteUserProfileCommand = new RelayCommand<UserProfile>(OnDeleteUserProfile);
            // Selecting a profile runs the same path as confirming, so both need
            // SelectedUserProfile set; when none is selected, nothing happens.
            SelectUserProfileCommand = new RelayCommandAsync(OnConfirm);
        }

        public ICommand CancelCommand { get; set; }

        public ICommand ConfirmCommand { get; set; }

        public ICommand CreateCommand { get; set; }
        public ICommand DeleteUserProfileCommand { get; set; }

        public bool IsValid => true;

        public ObservableCollection<UserProfile> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public UserProfile SelectedUserProfile
        {
            get => _selectedUserProfile;
            set => SetProperty(ref _selectedUserProfile, value);
        }

        public ICommand SelectUserProfileCommand { get; set; }

        public async Task Load(params object[] values)
        {
            if (values == null || values.Length < 1)
            {
                return;
            }

            // The params array is used only when its runtime type is UserProfile[], which holds
            // when a caller passes a UserProfile array as the single argument; a plain object[]
            // gives null and Items is left as it was.
            var profiles = values as UserProfile[];
            if (profiles != null)
            {
                Items = new ObservableCollection<UserProfile>(profiles);
            }
        }

        private async Task OnCancel()
        {
            await App.BackgroundProcessingService.GoBack();
        }

        private async Task OnConfirm()
        {
            if (SelectedUserProfile != null)
            {
                await OnSelectUserProfile(SelectedUserProfile);
            }
        }

        private async Task OnCreate()
        {
            await App.BackgroundProcessingService.Navigate<LoginView>(new LoginViewModelMessage
            {
                OfflineMode = true
            });
        }

        private async void OnDeleteUserProfile(UserProfile userProfile)
        {
            if (await App.AlertService.ShowYesNoQuestion("Are you sure you want to delete this entry?"))
            {
                // When the service returns null, the local database and the list are left
                // untouched.
                userProfile = await _userProfileService.DeleteUserProfile(userProfile);
                if (userProfile != null)
                {
                    // The database is identified by the tenant id, which is null when the profile
                    // has no tenant, together with the authentication provider id.
                    _deletableDatabase.DeleteDatabase(userProfile.Tenant?.Id, userProfile.AuthenticationProviderId);

                    // The list entry is found by file name rather than by reference to the
                    // returned object.
                    Items.Remove(Items.First(n => n.UserProfileFileName == userProfile.UserProfileFileName));
                    // Once the last profile is removed there is nothing left to pick, so the page
                    // goes back to the login options view.
                    if (Items.Count == 0)
                    {
                        await App.BackgroundProcessingService.GoBack<LoginOptionsView>();
                    }
                }
            }
        }

        private async Task OnSelectUserProfile(UserProfile userProfile)
        {
            await App.BackgroundProcessingService.Navigate<PinView>(new PinViewMessage(userProfile));
        }
    }
}
