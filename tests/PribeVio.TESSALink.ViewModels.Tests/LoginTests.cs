/*
 * Tests offline login against profiles saved in a temporary folder that each test creates and
 * Dispose deletes. The application manager fake reports that folder as the base directory and no
 * internet, so UserProfileService writes its files there. SavedProfile stores a profile entry and
 * then the user file written with a PIN. Service builds a LoginService2 whose navigation fake
 * plays the user on the PIN and EULA pages: it types _typedPin, accepts or declines by _acceptEula
 * and counts PIN pages in _pinPagesShown. The tests check the restored user, failure on a wrong
 * PIN or a declined EULA, profile lookup by tenant, and how synchronized tenants are recorded.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.ViewModels.Login;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Settings;
using PribeVio.TESSALink.ViewModels.UserProfiles;
using Xunit;

namespace PribeVio.TESSALink.ViewModels.Tests
{
    /// <summary>
    /// Classic-layout login: offline login against a saved, encrypted profile (EULA, PIN, user file)
    /// and the profile bookkeeping of UserProfileService.
    /// </summary>
    public sealed class LoginTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance gives each test its own folder, so tests never share
        /// profile files.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "h9-login-" + Guid.NewGuid().ToString("N"));
        readonly IApplicationManager _applicationManager;
        readonly UserProfileService _profiles;
        /// <summary>
        /// The user the login fills in; the PIN and EULA view models and the login service share
        /// this one object.
        /// </summary>
        readonly CurrentUser _currentUser = new CurrentUser();
        /// <summary>
        /// The PIN the fake PIN page enters; each test sets it before logging in.
        /// </summary>
        string _typedPin;
        bool _acceptEula = true;
        int _pinPagesShown;

        public LoginTests()
        {
            Directory.CreateDirectory(_folder);
            _applicationManager = Fake<IApplicationManager>.Create((name, args) =>
                name == "get_ApplicationBaseDirectory" ? _folder : name == "get_HasInternet" ? (object)false : null).Service;
            _profiles = new UserProfileService(
                Fake<IApplicationInformation>.Create((name, args) => name == "get_Build" ? "42" : null).Service,
                _applicationManager,
                new ServiceProxy());
        }

        public void Dispose()
        {
            // The recursive delete removes the folder together with every profile file written
            // during the test.
            Directory.Delete(_folder, true);
        }

        LoginService2 Service()
        {
            INavigationService navigation = null;
            navigation = Fake<INavigationService>.Create((name, args) =>
            {
                // The pages answer as a user would: the PIN page takes the typed PIN, the EULA page
                // the accept/decline choice.
                if (name == "NavigateModalAsync" && args[1] is PinViewModel pin)
                {
                    // Counted so the EULA test can show the PIN page never appeared.
                    _pinPagesShown++;
                    pin.Pin = _typedPin;
                    // The PIN is set and confirmed inside the navigation call itself, so the page
                    // has already been answered when NavigateModalAsync returns.
                    pin.ConfirmPinCommand.Execute(null);
                }
                else if (name == "NavigateModalAsync" && args[1] is EulaViewModel eula)
                {
                    (_acceptEula ? eula.AcceptCommand : eula.DeclineCommand).Execute(null);
                }
                return null;
            }).Service;

            // The EULA and PIN view models are real, and they share the navigation fake and the
            // current user, so their commands act on the state the login reads.
            return new LoginService2(
                Fake<IApplicationInformation>.Create((name, args) => name == "get_Build" ? "42" : null).Service,
                _applicationManager,
                Fake<IAuth0Service>.Create().Service,
                Fake<IExceptionHandlerService>.Create().Service,
                new EulaViewModel(navigation, _currentUser),
                Fake<IIdentitySelectorViewModel>.Create().Service,
                navigation,
                new PinViewModel(_currentUser, Fakes.Alerts(true), navigation, Fakes.Translation()),
                _currentUser,
                Fakes.Translation(),
                Fake<ICurrentSessionService>.Create().Service,
                _profiles,
                new ServiceProxy());
        }

        async Task<UserProfile> SavedProfile(string pin, bool eulaAccepted)
        {
            // A profile entry for the tenant, then the encrypted user file written with the PIN.
            await _profiles.SaveLocalUserProfile(new UserProfile
            {
                AuthenticationProviderId = "auth0|u1",
                EulaAgreement = new EulaAgreement { BuildVersion = "41", HasAcceptedEula = eulaAccepted },
                Tenant = IdNameValueObject.CreateNew("tenant::t1", "Tenant One"),
                UserName = "Pat Tester",
                UserProfileFileName = "u1.json"
            });
            // SaveUserProfile must succeed. It writes a user with read:asset under the given PIN,
            // and offline login later has to read that file back with the PIN.
            Assert.True(await _profiles.SaveUserProfile(Fakes.User("read:asset"), null, pin));
            // The entry is looked up by tenant and identity, the same pair the login tests use.
            return _profiles.GetProfile("tenant::t1", "auth0|u1");
        }

        [Fact]
        public async Task Offline_login_with_the_right_pin_restores_the_saved_user()
        {
            var profile = await SavedProfile("1234", eulaAccepted: true);
            _typedPin = "1234";

            // With the right PIN, the saved user file is read back into the current user: tenant,
            // name and scopes.
            Assert.True(await Service().OfflineLogin(profile));

            Assert.Equal("tenant::t1", _currentUser.TenantId);
            Assert.Equal("Pat Tester", _currentUser.Name);
            Assert.True(_currentUser.HasScope("read:asset"));
        }

        [Fact]
        public async Task Offline_login_with_a_wrong_pin_fails_and_leaves_the_user_signed_out()
        {
            var profile = await SavedProfile("1234", eulaAccepted: true);
            _typedPin = "9999";

            // A wrong PIN makes the login fail and leaves the current user without a tenant.
            Assert.False(await Service().OfflineLogin(profile));

            Assert.Null(_currentUser.TenantId);
        }

        [Fact]
        public async Task Declining_the_licence_agreement_ends_the_login_before_the_pin()
        {
            var profile = await SavedProfile("1234", eulaAccepted: false);
            _typedPin = "1234";
            _acceptEula = false;

            // The EULA was saved as not accepted, so the login asks for it first, and declining
            // stops it before any PIN page.
            Assert.False(await Service().OfflineLogin(profile));

            Assert.Equal(0, _pinPagesShown);
            Assert.Null(_currentUser.TenantId);
        }

        [Fact]
        public async Task A_profile_is_found_by_tenant_and_a_legacy_profile_without_tenant_is_the_fallback()
        {
            await SavedProfile("1234", eulaAccepted: true);
            // A second entry for the same identity with no tenant, which serves as the fallback.
            await _profiles.SaveLocalUserProfile(new UserProfile { AuthenticationProviderId = "auth0|u1", UserProfileFileName = "legacy.json" });

            Assert.Equal("u1.json", _profiles.GetProfile("tenant::t1", "auth0|u1").UserProfileFileName);
            // No entry exists for tenant::other, so the entry without a tenant is returned;
            // another identity gets null even though an entry exists for tenant::t1.
            Assert.Equal("legacy.json", _profiles.GetProfile("tenant::other", "auth0|u1").UserProfileFileName);
            Assert.Null(_profiles.GetProfile("tenant::t1", "auth0|someone-else"));
        }

        [Fact]
        public async Task Synchronized_tenants_are_recorded_once_on_the_profiles_of_the_identity()
        {
            await SavedProfile("1234", eulaAccepted: true);
            var service = Service();

            service.AddSynchronizedTenants("auth0|u1", "tenant::t1");
            // The repeated tenant::t1 is recorded only once, and the call for an identity with no
            // profiles adds nothing to this identity's list.
            service.AddSynchronizedTenants("auth0|u1", "tenant::t1", "tenant::t2");
            service.AddSynchronizedTenants("auth0|someone-else", "tenant::t3");

            Assert.Equal(new[] { "tenant::t1", "tenant::t2" }, _profiles.GetProfile("tenant::t1", "auth0|u1").SynchronizedTenants);
            // With a profile on disk that has synchronized tenants, offline login is reported as
            // possible.
            Assert.True(service.CanLoginOffline());
        }
    }
}
