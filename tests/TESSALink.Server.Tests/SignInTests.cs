/*
 * Runs the app's password sign-in against the test server and checks the user it produces.
 * PasswordGrant posts the token request through the device's HttpRepository. SignIn then fetches
 * /userinfo with the Auth0 client and lets CurrentUserBuilder fill a CurrentUser, refusing users
 * who lack the device permission. Other test classes call SignIn and Copy to make the shared
 * Backend.User the signed-in identity.
 */
using System.Linq;
using System.Threading.Tasks;
using Auth0.OidcClient;
using Microsoft.Extensions.DependencyInjection;
using PribeVio.Ignite;
using PribeVio.Ignite.Security;
using PribeVio.TESSALink;
using PribeVio.TESSALink.ViewModels;
using Xunit;

namespace TESSALink.Server.Tests
{
    /// <summary>
    /// The preview login (PribeVio.TESSALink.Mobile LoginViewModel through PribeVio.TESSALink.Mobile.Droid Auth0Service): the password grant through
    /// the app's HttpRepository, /userinfo through the Auth0 client, then CurrentUserBuilder.
    /// </summary>
    [Collection(BackendCollection.Name)]
    public class SignInTests
    {
        private readonly Backend _backend;

        public SignInTests(Backend backend)
        {
            _backend = backend;
        }

        /// <summary>
        /// The request PribeVio.TESSALink.Mobile.Droid Auth0Service.Login sends.
        /// </summary>
        public static Task<AuthenticationToken> PasswordGrant(Backend backend, string username, string password)
        {
            var request = new
            {
                grant_type = "password",
                username,
                password,
                audience = backend.Settings.Audience,
                scope = "openid profile email",
                client_id = backend.Settings.ClientId,
                client_secret = ""
            };
            // The token endpoint sits on the server's own domain. The body's audience and client
            // id come from the same ServerSettings the server was started with.
            return backend.Device.GetRequiredService<IHttpRepository>().Post<object, AuthenticationToken>($"https://{backend.Settings.Domain}/oauth/token", request);
        }

        /// <summary>
        /// Signs in as PribeVio.TESSALink.Mobile LoginViewModel does and fills the device's current user.
        /// </summary>
        public static async Task<CurrentUser> SignIn(Backend backend, string username, string password, CurrentUser user = null)
        {
            // Without a user argument a new CurrentUser is filled, leaving Backend.User untouched
            // until Copy is called.
            user ??= new CurrentUser();
            AuthenticationToken token = await PasswordGrant(backend, username, password);
            user.AccessToken = token.AccessToken;
            user.IdToken = token.TokenId;
            var client = new Auth0Client(new Auth0ClientOptions { Domain = backend.Settings.Domain, ClientId = backend.Settings.ClientId, Scope = "openid profile email" });
            var userInfo = await client.GetUserInfoAsync(user.AccessToken);
            // A userinfo error fails the test, with the error text as the message.
            Assert.False(userInfo.IsError, userInfo.Error);
            // "browse:desktop-app" is the permission the builder checks. A user without it gets a
            // TESSALinkException, as the viewer test shows.
            CurrentUserBuilder.Build(user, userInfo.Claims, "browse:desktop-app");
            return user;
        }

        [Fact]
        public async Task A_password_sign_in_gives_the_user_of_the_app_metadata_claim()
        {
            CurrentUser user = await SignIn(_backend, "tech@tessalink.test", "Tech!2024");

            Assert.False(string.IsNullOrEmpty(user.AccessToken));
            // A JWT id token has three dot-separated parts: header, payload and signature.
            Assert.Equal(3, user.IdToken.Split('.').Length);
            Assert.Equal("auth0|tech-001", user.AuthenticationProviderId);
            Assert.Equal("tech@tessalink.test", user.Email);
            Assert.Equal(Backend.Tenant, user.TenantId);
            Assert.Contains("create:asset", user.Scopes);
        }

        [Fact]
        public async Task A_wrong_password_is_refused_as_Forbidden()
        {
            // The refusal surfaces from the HTTP repository as an IgniteException whose message is
            // the status name.
            var error = await Assert.ThrowsAsync<IgniteException>(() => PasswordGrant(_backend, "tech@tessalink.test", "wrong"));

            Assert.Equal("Forbidden", error.Message);
        }

        [Fact]
        public async Task A_user_without_the_device_permission_is_refused_after_sign_in()
        {
            var error = await Assert.ThrowsAsync<TESSALinkException>(() => SignIn(_backend, "viewer@tessalink.test", "View!2024"));

            Assert.StartsWith("You are not authorized to run TESSALink on this device.", error.Message);
        }

        [Fact]
        public async Task A_user_with_two_identities_switches_tenant_and_the_next_userinfo_says_so()
        {
            CurrentUser lead = await SignIn(_backend, "lead@tessalink.test", "Lead!2024", new CurrentUser());
            // The switch call is authorised with the lead's token, so that token must be in
            // Backend.User first.
            Copy(lead, _backend.User);

            var switched = await _backend.Connected<PribeVio.TESSALink.Domain.IUserDomainService>().SwitchIdentity(lead.AuthenticationProviderId, Backend.Branch);
            // A second sign-in is needed because the tenant comes from the userinfo claims. The
            // switch stays in effect on the shared server for later tests.
            CurrentUser again = await SignIn(_backend, "lead@tessalink.test", "Lead!2024");

            Assert.Equal(Backend.Branch, switched.TenantId);
            Assert.Equal(Backend.Branch, again.TenantId);
        }

        /// <summary>
        /// Copies field by field because Backend.User is the instance registered with the device.
        /// Assigning a new object to the variable would not reach the device.
        /// </summary>
        public static void Copy(CurrentUser from, CurrentUser to)
        {
            to.AccessToken = from.AccessToken;
            to.IdToken = from.IdToken;
            to.AuthenticationProviderId = from.AuthenticationProviderId;
            to.Email = from.Email;
            to.Name = from.Name;
            to.TenantId = from.TenantId;
            to.IsGovUser = from.IsGovUser;
            to.Scopes = from.Scopes;
        }
    }
}
