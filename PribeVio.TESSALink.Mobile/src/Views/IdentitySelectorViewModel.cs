/*
 * Lists the tenant identities of the signed-in user for selection. Selecting one switches the
 * current user to that tenant, then opens the PIN view in offline mode or the main shell
 * otherwise. Load must run before the command is used, because OnSelectIdentity reads the metadata
 * that Load stores. The current user object is changed in place, so other code that holds it sees
 * the new tenant, scopes and name.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Security;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using CurrentUser = PribeVio.TESSALink.ViewModels.CurrentUser;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class IdentitySelectorViewModel : DomainObject, IViewModel
    {
        private readonly ICurrentUser _currentUser;
        private readonly ITenantDomainService _tenantDomainService;
        private readonly IUserDomainService _userDomainService;
        private ApplicationUserMetadata _applicationUserMetadata;
        private ObservableCollection<IdNameValueObject> _items;
        public IdentitySelectorViewModel(ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy)
        {
            _currentUser = currentUser;
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(true);
            _userDomainService = domainServiceProxy.GetServiceProxy<IUserDomainService>(true);
            SelectIdentityCommand = new RelayCommand<IdNameValueObject>(OnSelectIdentity);
        }

        public bool IsValid { get { return true; } }
        public ObservableCollection<IdNameValueObject> Items { get => _items; set => SetProperty(ref _items, value); }
        public bool OfflineMode { get; set; } = false;
        public ICommand SelectIdentityCommand { get; set; }

        public async Task Load(params object[] values)
        {
            if (values != null)
            {
                // Anything other than ApplicationUserMetadata in the first slot leaves Items
                // unset. The optional second value turns on offline mode only when it is a bool.
                if (values.Length >= 1)
                {
                    var value = values[0];
                    if (value is ApplicationUserMetadata)
                    {
                        _applicationUserMetadata = value as ApplicationUserMetadata;
                        if (values.Length >= 2)
                        {
                            value = values[1];
                            if ((value is bool offlineMode))
                                OfflineMode = offlineMode;
                        }
                        // Only identities whose government flag matches the current user's are
                        // fetched. For example, a non-government user with identities for tenants
                        // A (gov), B and C gets B and C listed.
                        var identities = await _tenantDomainService.GetByIds(_applicationUserMetadata.UserIdentities.Where(n => n.IsGovUser == _currentUser.IsGovUser).Select(n => n.TenantId).ToArray());
                        // A tenant without a corporate contact name is shown by its Id instead.
                        // The list is sorted by display name.
                        Items = new ObservableCollection<IdNameValueObject>(identities.Select(n => IdNameValueObject.CreateNew(((Model.Tenants.Tenant)n).Id, n.CorporateContact.Name ?? ((Model.Tenants.Tenant)n).Id)).OrderBy(n => n.Name));
                        // This picks the identity of the other kind, government or not, that has
                        // the latest LastLogin. A null LastLogin counts as DateTime.MinValue, so
                        // it is chosen only when no other entry of that kind has a login time.
                        var mostRecentLogin = _applicationUserMetadata.UserIdentities.Where(n => n.IsGovUser != _currentUser.IsGovUser).OrderByDescending(n => n.LastLogin ?? DateTime.MinValue).FirstOrDefault();
                        // The entry is inserted after sorting so it stays at the top. Its label
                        // names the other kind of login.
                        if (mostRecentLogin != null)
                            Items.Insert(0, IdNameValueObject.CreateNew(mostRecentLogin.TenantId, _currentUser.IsGovUser ? "Most recent TESSALink login" : "Most recent TESSALink Government login"));
                    }
                }
            }
        }

        private async void OnSelectIdentity(IdNameValueObject selectedTenant)
        {
            // Choosing the tenant that is already active skips the switch and only navigates.
            if (_currentUser.TenantId != selectedTenant.Id)
                await App.BackgroundProcessingService.Run
                    (
                        async () =>
                        {
                            // Run receives the switch work and a second delegate that does the
                            // navigation.
                            var user = (await _userDomainService.SwitchIdentity(_currentUser.AuthenticationProviderId, selectedTenant.Id));
							// When the switch returns null, the current user is left unchanged.
							// The setters are only on the concrete CurrentUser, hence the casts.
							if (user != null)
							{
                                ((CurrentUser)_currentUser).TenantId = user.TenantId;
                                ((CurrentUser)_currentUser).IsGovUser = _applicationUserMetadata.UserIdentities.FirstOrDefault(n => n.TenantId == user.TenantId)?.IsGovUser ?? false;
                                ((CurrentUser)_currentUser).Scopes = _applicationUserMetadata.UserIdentities.FirstOrDefault(n => n.TenantId == user.TenantId)?.Permissions ?? new string[] { };
                                ((CurrentUser)_currentUser).TenantName = selectedTenant.Name;
                            }
						},
						async () =>
						{
							if (OfflineMode)
								await App.BackgroundProcessingService.Navigate<PinView>(new PinViewMessage(true));
							else
								await App.BackgroundProcessingService.SwitchMainPage<ShellView>();
						}
                    );
            else
            {
                if (OfflineMode)
                    await App.BackgroundProcessingService.Navigate<PinView>(new PinViewMessage(true));
                else
                    await App.BackgroundProcessingService.SwitchMainPage<ShellView>();
            }
        }
    }
}
