/*
 * Lets a user pick which tenant identity to work under. The caller sets UserIdentities, then Load
 * shows a loading popup and fetches the tenants of identities whose government flag matches the
 * current user. It sorts them by name and puts a shortcut to the most recent identity of the other
 * kind on top. Choosing an entry runs OnSelect, which switches identity only when the tenant
 * differs, raises OnIdentitySelectorCompleted with the new user or null, and navigates back.
 * Errors in either path go to the exception handler, and the popup is hidden in every case.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Security;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace PribeVio.TESSALink.ViewModels.Settings
{
    public class IdentitySelectorViewModel : ViewModel, IIdentitySelectorViewModel
    {
        /// <summary>
        /// Receives null when the chosen tenant was already the current one and no switch was made.
        /// </summary>
        public event Action<IUser> OnIdentitySelectorCompleted = e => { };

        private readonly ILoadingService _loadingService;
        private readonly INavigationService _navigationService;

        private IDomainServiceProxy _domainServiceProxy;
        private IExceptionHandlerService _exceptionHandlerService;

        private ObservableCollection<IdNameValueObject> _tenants;

        public IdentitySelectorViewModel(IDomainServiceProxy domainServiceProxy, IExceptionHandlerService exceptionHandlerService, ILoadingService loadingService, INavigationService navigationService, ICurrentUser currentUser)
            : base(currentUser)
        {
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));

            SelectCommand = new RelayCommand<IdNameValueObject>(OnSelect);
        }

        public RelayCommand<IdNameValueObject> SelectCommand { get; set; }

        public ObservableCollection<IdNameValueObject> Tenants
        {
            get { return _tenants; }
            set { SetProperty(ref _tenants, value); }
        }

        /// <summary>
        /// Must be assigned before Load runs, since Load reads it to choose the tenants and the
        /// recent-login entry.
        /// </summary>
        public ApplicationUserIdentity[] UserIdentities { get; set; }

        public async override void Load()
        {
            try
            {
                await _loadingService.ShowLoadingPopup();

                var tenants = await _domainServiceProxy.GetServiceProxy<ITenantDomainService>(true).GetByIds(UserIdentities.Where(n => n.IsGovUser == CurrentUser.IsGovUser).Select(n => n.TenantId).ToArray());

                // Each tenant's display name is its corporate contact name, falling back to the
                // tenant id when that name is null.
                Tenants = new ObservableCollection<IdNameValueObject>(tenants.Select(n => IdNameValueObject.CreateNew(((Tenant)n).Id, n.CorporateContact.Name ?? ((Tenant)n).Id)).OrderBy(n => n.Name));

                // Picks the identity with the opposite government flag and the latest LastLogin; a
                // null LastLogin sorts as DateTime.MinValue, so it comes last.
                var lastTenant = UserIdentities.Where(n => n.IsGovUser != CurrentUser.IsGovUser)
                    .OrderByDescending(n => n.LastLogin ?? DateTime.MinValue)
                    .FirstOrDefault();

                if (lastTenant != null)
                {
                    // The label names the other kind of login, so a government user sees "Most
                    // recent TESSALink login" at index 0.
                    Tenants.Insert(0, IdNameValueObject.CreateNew(lastTenant.TenantId, CurrentUser.IsGovUser == true ? "Most recent TESSALink login" : "Most recent TESSALink Government login"));
                }
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
            finally
            {
                await _loadingService.HideLoadingPopup();
            }
        }

        private async void OnSelect(IdNameValueObject selectedTenant)
        {
            try
            {
                await _loadingService.ShowLoadingPopup();

                IUser user = null;

                // Selecting the tenant already in use skips the service call and leaves user null.
                if (CurrentUser.TenantId != selectedTenant.Id)
                {
                    user = await _domainServiceProxy.GetServiceProxy<IUserDomainService>(true).SwitchIdentity(CurrentUser.AuthenticationProviderId, selectedTenant.Id);
                }

                OnIdentitySelectorCompleted(user);

                await _navigationService.GoBack();
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
            finally
            {
                await _loadingService.HideLoadingPopup();
            }
        }
    }
}
