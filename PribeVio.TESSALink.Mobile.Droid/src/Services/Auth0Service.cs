/*
 * Authenticates users against Auth0 in two ways: browser-based OIDC login through Auth0Client, and
 * a direct password-grant POST to the domain's /oauth/token endpoint. Both paths write the
 * resulting tokens into the shared current user. GetUserInfoAsync builds a client from the same
 * options to look up the profile behind an access token. The injected ICurrentUser must actually
 * be a CurrentUser, because both login paths cast it and the casts throw otherwise.
 */
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Results;
using PribeVio.Ignite;
using PribeVio.Ignite.Security;
using PribeVio.TESSALink.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using Microsoft.Extensions.Options;
using System.Threading.Tasks;
using OidcClient = Auth0.OidcClient;

namespace PribeVio.TESSALink.Mobile.Droid.Services
{
    public class Auth0Service : IAuth0Service
    {
        private readonly ClientAuthenticationOptions _clientAuthenticationOptions;
        private readonly ICurrentUser _currentUser;
        private readonly IHttpRepository _httpRepository;

        #region Constructor

        public Auth0Service(ICurrentUser currentUser, IOptions<ClientAuthenticationOptions> clientAuthenticationOptions, IHttpRepository httpRepository)
        {
            // Null options values or a null current user stop construction with a
            // TESSALinkException.
            _clientAuthenticationOptions = clientAuthenticationOptions.Value ?? throw new TESSALinkException(nameof(clientAuthenticationOptions));
            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            _httpRepository = httpRepository;
        }

        #endregion Constructor

        public async Task<LoginResult> ShowAuth0Login()
        {
            var client = new OidcClient.Auth0Client(new OidcClient.Auth0ClientOptions
            {
                Domain = _clientAuthenticationOptions.Domain,
                ClientId = _clientAuthenticationOptions.ClientId,
                Scope = _clientAuthenticationOptions.Scopes
            });

            // The audience is sent as an extra authorize parameter so the issued access token
            // targets the configured API.
            LoginResult loginResponse = await client.LoginAsync(new { audience = _clientAuthenticationOptions.Audience });

            // On a failed login, null is returned and the current user is left unchanged.
            if (loginResponse.IsError) return null;

            // The current user is filled from the login result, with "browse:mobile-app" passed to
            // the builder along with it.
            CurrentUserBuilder.Build((CurrentUser)_currentUser, loginResponse, "browse:mobile-app");

            return loginResponse;
        }

        public async Task<UserInfoResult> GetUserInfoAsync(string accessToken)
        {
            var client = new OidcClient.Auth0Client(new OidcClient.Auth0ClientOptions
            {
                Domain = _clientAuthenticationOptions.Domain,
                ClientId = _clientAuthenticationOptions.ClientId,
                Scope = _clientAuthenticationOptions.Scopes
            });

            return await client.GetUserInfoAsync(accessToken);
        }

        public async Task<AuthenticationToken> Login(string username, string password)
        {
            // The password grant bypasses the browser: username, password and client credentials
            // are posted as one request to the token endpoint.
            string url = $"https://{_clientAuthenticationOptions.Domain}/oauth/token";

            var request = new
            {
                grant_type = "password",
                username = username,
                password = password,
                audience = _clientAuthenticationOptions.Audience,
                scope = _clientAuthenticationOptions.Scopes,
                client_id = _clientAuthenticationOptions.ClientId,
                client_secret = _clientAuthenticationOptions.ClientSecret
            };

            var result = await _httpRepository.Post<object, AuthenticationToken>(url, request);

            // Tokens are stored only when the post returns a result; the response's TokenId
            // becomes the user's IdToken.
            if (result != null)
            {
                ((CurrentUser)_currentUser).AccessToken = result.AccessToken;
                ((CurrentUser)_currentUser).IdToken = result.TokenId;
            }

            return result;
        }
    }
}
