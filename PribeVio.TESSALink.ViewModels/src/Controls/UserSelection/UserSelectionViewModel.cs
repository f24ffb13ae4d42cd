using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Controls.UserSelection
{
    /// <summary>
    /// This ViewModel renders and controls user selection when embedded in a FlyoutPage.
    /// </summary>
    public class UserSelectionViewModel : ViewModel, IUserSelectionViewModel
    {
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly INavigationService _navigationService;
        private string _cancelButtonText;
        private string _labelText;
        private string _selectButtonText;
        private IdNameValueObject _selectedUser;
        private string _titleText;
        private ObservableCollection<IdNameValueObject> _users;

        /// <summary>
        /// Raised when a user has been selected.
        /// </summary>
        public event Action<IdNameValueObject> OnItemSelected = e => { };

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="currentSessionService">The CurrentSessionService</param>
        /// <param name="currentUser">The CurrentUser</param>
        /// <param name="navigationService">The NavigationService</param>
        /// <param name="domainServiceProxy">The DomainServiceProxy</param>
        public UserSelectionViewModel(ICurrentSessionService currentSessionService, ICurrentUser currentUser, INavigationService navigationService, IDomainServiceProxy domainServiceProxy) : base(currentUser)
        {
            // Session and proxy are checked before the navigation service, so a null navigation
            // service surfaces as a TESSALinkException rather than an ArgumentNullException.
            _currentSessionService = currentSessionService ?? throw new ArgumentNullException(nameof(currentSessionService));
            _domainServiceProxy = domainServiceProxy ?? throw new ArgumentNullException(nameof(domainServiceProxy));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            CancelCommand = new RelayCommand(OnCancel);
            SelectCommand = new RelayCommand(OnSelect);
            ClearCommand = new RelayCommand(OnClear);
        }

        /// <summary>
        /// The cancel button text.
        /// </summary>
        public string CancelButtonText
        {
            get { return _cancelButtonText; }
            set { SetProperty(ref _cancelButtonText, value); }
        }

        /// <summary>
        /// Cancel button command.
        /// </summary>
        public RelayCommand CancelCommand { get; set; }

        /// <summary>
        /// Clear button command.
        /// </summary>
        public RelayCommand ClearCommand { get; set; }

        /// <summary>
        /// The label text.
        /// </summary>
        public string LabelText
        {
            get
            {
                return _labelText;
            }
            set
            {
                SetProperty(ref _labelText, value);
            }
        }

        /// <summary>
        /// The select button text.
        /// </summary>
        public string SelectButtonText
        {
            get { return _selectButtonText; }
            set { SetProperty(ref _selectButtonText, value); }
        }

        /// <summary>
        /// Select button command.
        /// </summary>
        public RelayCommand SelectCommand { get; set; }

        /// <summary>
        /// The selected user.
        /// </summary>
        public IdNameValueObject SelectedUser
        {
            get
            {
                return _selectedUser;
            }
            set
            {
                SetProperty(ref _selectedUser, value);
            }
        }

        /// <summary>
        /// The page title.
        /// </summary>
        public string TitleText
        {
            get { return _titleText; }
            set { SetProperty(ref _titleText, value); }
        }

        /// <summary>
        /// List of user.
        /// </summary>
        public ObservableCollection<IdNameValueObject> Users
        {
            get
            {
                return _users;
            }
            set
            {
                SetProperty(ref _users, value);
            }
        }

        /// <summary>
        /// Clears the OnItemSelected event subscribers.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task ClearSelectItemEvent()
        {
            // This drops every subscriber, including the empty handler set by the initializer;
            // OnSelect uses a null-conditional invoke so selecting afterwards still works but
            // notifies nobody.
            OnItemSelected = null;
        }

        /// <summary>
        /// Loads this ViewModel.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task Load()
        {
            // The connected-or-offline choice is read from the session on each call, so the users
            // and the current user may come from different sources if the session flag changes
            // between the two awaits.
            var users = (await _domainServiceProxy.GetServiceProxy<IUserDomainService>(_currentSessionService.GetUseConnectedServices()).GetAll(CurrentUser.TenantId)).Cast<Model.Users.User>();
            // Display names join first and last name with one space, so a user with only a first
            // name shows a trailing space.
            Users = new ObservableCollection<IdNameValueObject>(users.Select(x => IdNameValueObject.CreateNew(x.Id, x.FirstName + " " + x.LastName)));
            // The signed-in user is preselected only when a matching user record exists; otherwise
            // SelectedUser keeps whatever value it had before Load.
            var currentUser = await _domainServiceProxy.GetServiceProxy<IUserDomainService>(_currentSessionService.GetUseConnectedServices()).GetByAuthenticationProviderUserId(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);
            if (currentUser != null)
            {
                // A new IdNameValueObject is created rather than taken from Users, so the
                // preselected value may not be reference-equal to any list item.
                SelectedUser = IdNameValueObject.CreateNew(((Model.Users.User)currentUser).Id, currentUser.FirstName + " " + currentUser.LastName);
            }
        }

        /// <summary>
        /// On cancel handler.
        /// </summary>
        private async void OnCancel()
        {
            // Clearing before going back lets callers that read SelectedUser after navigation see
            // that nothing was chosen.
            SelectedUser = null;
            await _navigationService.GoBack();
        }

        /// <summary>
        /// On clear handler.
        /// </summary>
        private async void OnClear()
        {
            SelectedUser = null;
        }

        /// <summary>
        /// On select handler.
        /// </summary>
        private async void OnSelect()
        {
            // Select does nothing while no user is chosen, leaving the page open.
            if (SelectedUser != null)
            {
                OnItemSelected?.Invoke(SelectedUser);
                await _navigationService.GoBack();
            }
        }
    }
}
