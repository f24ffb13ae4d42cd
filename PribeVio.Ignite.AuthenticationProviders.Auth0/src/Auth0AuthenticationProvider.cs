/*
 * Puts the sign-in service's HTTP endpoints behind the application's authentication provider
 * interface. Every management operation first gets a client-credentials token from
 * GetManagementAuthentication, then sends it with its request through IHttpRepository. Each such
 * call therefore costs one extra token request. Updates and deletions read the stored account with
 * GetUserById, build a patch message from it and write it back, so the per-tenant identities in
 * app_metadata are always rewritten from their current state. Sign-in posts the password grant
 * with the client id and secret, and the reset email posts only the client id; neither uses a
 * management token. Claims of an already signed-in user are read locally, with no HTTP call.
 */
using PribeVio.Ignite.AuthenticationProviders.Auth0.Model;
using PribeVio.Ignite.Security;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace PribeVio.Ignite.AuthenticationProviders.Auth0
{
    /// <summary>
    /// Manages users on the sign-in service through its management API (/api/v2), authorised by a
    /// client-credentials token, and signs users in with the password grant. Tenant and permission
    /// data live in each user's app_metadata.
    /// </summary>
    public class Auth0AuthenticationProvider : IAuthenticationProvider
    {
        /// <summary>
        /// Name of the claim that carries app_metadata as a JSON object.
        /// </summary>
        public const string ApplicationMetadataClaimType = "https://pribevio-ignite-tessalink:auth0:com/app_metadata";

        /// <summary>
        /// An administrator must hold exactly this permission; GetApplicationUserMetadata and
        /// IsUserAdmin compare against it with an ordinal match.
        /// </summary>
        private const string AdministratorPermission = "admin:pribevio";

        /// <summary>
        /// Falls back to default options when none are supplied; only IsRunningOnGovCloud is read
        /// from it.
        /// </summary>
        private readonly ApplicationOptions _applicationOptions;
        private readonly IHttpRepository _httpRepository;
        /// <summary>
        /// Supplies the domain, client credentials, audience, scope and connection name used by
        /// every request.
        /// </summary>
        private readonly Auth0AuthenticationProviderOptions _options;

        public Auth0AuthenticationProvider(IHttpRepository httpRepository, IOptions<Auth0AuthenticationProviderOptions> options, IOptions<ApplicationOptions> applicationOptions)
        {
            _httpRepository = httpRepository ?? throw new ArgumentNullException(nameof(httpRepository));
            // Both the options wrapper and its Value must be non-null, so a missing configuration
            // fails at construction rather than on the first request.
            _options = (options ?? throw new ArgumentNullException(nameof(options))).Value ?? throw new ArgumentNullException(nameof(options.Value));
            _applicationOptions = applicationOptions?.Value ?? new ApplicationOptions();
        }

        /// <summary>
        /// Domain is a bare host name; the scheme is always https.
        /// </summary>
        private string BaseUrl => $"https://{_options.Domain}";

        /// <summary>
        /// Reflects where this application runs, not anything stored on a user. CreateUser and
        /// UpdateUser pass it into the messages they send.
        /// </summary>
        private bool IsGovUser => _applicationOptions.IsRunningOnGovCloud;

        private string ManagementApiUrl => $"{BaseUrl}/api/v2";

        public async Task ChangePassword(string authenticationProviderUserId, string newPassword)
        {
            string authentication = await GetManagementAuthentication();
            // The id is escaped so that any reserved characters stay inside one path segment; the
            // returned user is not used.
            await _httpRepository.Patch<ChangePasswordMessage, Auth0User>($"{ManagementApiUrl}/users/{Uri.EscapeDataString(authenticationProviderUserId)}", authentication, new ChangePasswordMessage(newPassword));
        }

        public async Task<string> CreateUser(string tenantId, IUser user, bool verifyEmail = true, bool sendResetPasswordEmail = true)
        {
            string authentication = await GetManagementAuthentication();
            var newUser = NewAuth0User.CreateNew(tenantId, user, verifyEmail, IsGovUser, _options.Connection);
            var createdUser = await _httpRepository.Post<NewAuth0User, Auth0User>($"{ManagementApiUrl}/users", authentication, newUser);

            // A missing response or one without an id counts as failure, so callers never receive
            // a null or empty id.
            if (createdUser == null || string.IsNullOrEmpty(createdUser.AuthenticationProviderUserId))
                throw new IgniteException($"The user {user.Email} could not be created.");

            // Sent only after creation succeeded. If sending throws, the account already exists
            // but its id is not returned.
            if (sendResetPasswordEmail)
                await SendResetPasswordEmail(user.Email);

            return createdUser.AuthenticationProviderUserId;
        }

        /// <summary>
        /// Removes the user from one tenant. The account itself is deleted only when that tenant
        /// was its last identity; otherwise the remaining identities stay and, if the removed
        /// tenant was the active one, the first remaining identity becomes active.
        /// </summary>
        public async Task DeleteUser(string tenantId, string authenticationProviderUserId)
        {
            // The cast relies on GetUserById returning an Auth0User. A missing account makes the
            // whole delete a no-op.
            var existingUser = (Auth0User)await GetUserById(authenticationProviderUserId);
            if (existingUser == null)
                return;

            string authentication = await GetManagementAuthentication();
            // An account without app_metadata or without identities is treated as having an empty
            // identity list.
            var identities = existingUser.ApplicationMetadata?.UserIdentities ?? new ApplicationUserIdentity[0];
            var remainingIdentities = identities.Where(n => n.TenantId != tenantId).ToArray();

            // A profile without identities belongs to its active tenant alone.
            bool belongsToTenant = identities.Length > 0 ? remainingIdentities.Length < identities.Length : existingUser.TenantId == tenantId;
            // Example: with identities for tenants A and B, deleting tenant C leaves two
            // remaining, so the method returns without changes.
            if (!belongsToTenant)
                return;

            // Removing the last identity deletes the whole account instead of leaving one that has
            // no tenant.
            if (remainingIdentities.Length == 0)
            {
                await _httpRepository.Delete($"{ManagementApiUrl}/users/{Uri.EscapeDataString(authenticationProviderUserId)}", authentication);
                return;
            }

            // Reaching this line means the identity list was non-empty, so ApplicationMetadata is
            // non-null here. The message keeps the current active tenant and stored gov flag; only
            // the identity list is replaced next.
            var message = Auth0UserUpdateMessage.CreateNew(existingUser.TenantId, existingUser, existingUser.ApplicationMetadata.IsGovUser);
            message.ApplicationMetadata.UserIdentities = remainingIdentities;
            // Example: active tenant A with identities A and B, deleting A. The remaining list is
            // [B], so B becomes active with B's gov flag.
            if (message.ApplicationMetadata.TenantId == tenantId)
            {
                message.ApplicationMetadata.TenantId = remainingIdentities[0].TenantId;
                message.ApplicationMetadata.IsGovUser = remainingIdentities[0].IsGovUser;
            }

            await _httpRepository.Patch<Auth0UserUpdateMessage, Auth0User>($"{ManagementApiUrl}/users/{Uri.EscapeDataString(authenticationProviderUserId)}", authentication, message);
        }

        /// <summary>
        /// Issues a password-change ticket for the account with this email and returns its link.
        /// </summary>
        public async Task<string> GenerateResetPasswordLink(string email)
        {
            // The ticket endpoint takes a user id, so the email is resolved first. An unknown
            // email throws here instead of returning null.
            var user = await GetUserByEmail(email);
            if (user == null)
                throw new IgniteNotFoundException($"User {email} was not found.");

            string authentication = await GetManagementAuthentication();
            var response = await _httpRepository.Post<object, ChangePasswordResponseMessage>($"{ManagementApiUrl}/tickets/password-change", authentication, new Dictionary<string, object>
            {
                { "user_id", user.AuthenticationProviderUserId },
                { "mark_email_as_verified", true }
            });

            // Null when the service sends back no body.
            return response?.Ticket;
        }

        /// <summary>
        /// Reads the signed-in user from the claims: the subject, email and name claims and the
        /// app_metadata claim. Administrators hold the admin permission in the active tenant.
        /// </summary>
        public Task<IApplicationUserMetadata> GetApplicationUserMetadata(ClaimsPrincipal claimsPrincipal)
        {
            if (claimsPrincipal == null)
                throw new ArgumentNullException(nameof(claimsPrincipal));

            // app_metadata arrives as one JSON string claim. When it is absent or empty, defaults
            // are used, so the user still gets an id and email but no tenant or permissions.
            string appMetadataJson = claimsPrincipal.FindFirst(ApplicationMetadataClaimType)?.Value;
            var appMetadata = !string.IsNullOrEmpty(appMetadataJson)
                ? JsonConvert.DeserializeObject<Auth0UserApplicationMetadata>(appMetadataJson)
                : new Auth0UserApplicationMetadata();

            // Permissions come from the identity whose tenant is the active tenant, else from the
            // top-level authorization, else an empty list. Example: active tenant B with
            // identities A and B uses B's list even when a top-level list also exists.
            var permissions = appMetadata.UserIdentities?.FirstOrDefault(n => n.TenantId == appMetadata.TenantId)?.Permissions
                ?? appMetadata.Authorization?.Permissions
                ?? new string[0];

            IApplicationUserMetadata metadata = new Auth0ApplicationUserMetadata
            {
                AuthenticationProviderUserId = claimsPrincipal.FindFirst("sub")?.Value ?? claimsPrincipal.FindFirst(ClaimTypes.NameIdentifier)?.Value,
                Authorization = new ApplicationUserAuthorization { Permissions = permissions },
                Email = claimsPrincipal.FindFirst("email")?.Value ?? claimsPrincipal.FindFirst(ClaimTypes.Email)?.Value,
                IsAdmin = permissions.Contains(AdministratorPermission),
                IsGovUser = appMetadata.IsGovUser,
                Name = appMetadata.Name ?? claimsPrincipal.FindFirst("name")?.Value,
                TenantId = appMetadata.TenantId,
                UserIdentities = appMetadata.UserIdentities
            };

            // No I/O happens, so an already completed task is returned.
            return Task.FromResult(metadata);
        }

        public async Task<string[]> GetAuth0UserIds(int pageSize = 100, int pageNumber = 0)
        {
            string authentication = await GetManagementAuthentication();
            // fields=user_id with include_fields=true asks for only the id of each user. Pages
            // count from 0 here, with pageSize users per page.
            var users = await _httpRepository.Get<Auth0User[]>($"{ManagementApiUrl}/users?fields=user_id&include_fields=true&per_page={pageSize}&page={pageNumber}", authentication);

            // A null response gives an empty array, not null.
            return (users ?? new Auth0User[0]).Select(n => n.AuthenticationProviderUserId).ToArray();
        }

        public async Task<string[]> GetPermissions(string tenantId, string authenticationProviderUserId)
        {
            var user = await GetUserById(authenticationProviderUserId);
            if (user == null)
                return new string[0];

            // A missing account, a tenant without an entry, and an entry holding null all give an
            // empty array. A null tenant id is looked up as an empty one.
            return user.AllPermissions.TryGetValue(tenantId ?? string.Empty, out string[] permissions) && permissions != null ? permissions : new string[0];
        }

        public async Task<string[]> GetRolePermissions(string roleId)
        {
            string authentication = await GetManagementAuthentication();
            // Both role lookups escape the role id into the path and turn a null response into an
            // empty array.
            var permissions = await _httpRepository.Get<RolePermission[]>($"{ManagementApiUrl}/roles/{Uri.EscapeDataString(roleId)}/permissions", authentication);

            return (permissions ?? new RolePermission[0]).Select(n => n.PermissionName).ToArray();
        }

        public async Task<string[]> GetRoleUsers(string roleId)
        {
            string authentication = await GetManagementAuthentication();
            var users = await _httpRepository.Get<Auth0User[]>($"{ManagementApiUrl}/roles/{Uri.EscapeDataString(roleId)}/users", authentication);

            return (users ?? new Auth0User[0]).Select(n => n.AuthenticationProviderUserId).ToArray();
        }

        /// <summary>
        /// Returns null when no account has this email.
        /// </summary>
        public async Task<IUser> GetUserByEmail(string email)
        {
            string authentication = await GetManagementAuthentication();
            // The email is escaped into the query string. When several accounts share the address,
            // only the first returned is used.
            var users = await _httpRepository.Get<Auth0User[]>($"{ManagementApiUrl}/users-by-email?email={Uri.EscapeDataString(email)}", authentication);

            return users?.FirstOrDefault();
        }

        /// <summary>
        /// Returns null when the account does not exist.
        /// </summary>
        public async Task<IUser> GetUserById(string authenticationProviderUserId)
        {
            string authentication = await GetManagementAuthentication();
            // Only the repository's "Not Found" failure becomes null; any other IgniteException
            // still propagates. DeleteUser relies on this null to treat a missing account as a
            // no-op.
            try
            {
                return await _httpRepository.Get<Auth0User>($"{ManagementApiUrl}/users/{Uri.EscapeDataString(authenticationProviderUserId)}", authentication);
            }
            catch (IgniteException exception) when (exception.Message == "Not Found")
            {
                return null;
            }
        }

        /// <summary>
        /// Users holding an identity for the tenant, or with it as their active tenant.
        /// </summary>
        public async Task<IUser[]> GetUsersByTenantId(string tenantId)
        {
            string authentication = await GetManagementAuthentication();
            // The whole search expression is escaped as one query value. It matches users whose
            // active tenant is the id, or who hold an identity for that tenant.
            string query = Uri.EscapeDataString($"app_metadata.tenantId:\"{tenantId}\" OR app_metadata.userIdentities.tenantId:\"{tenantId}\"");
            var users = await _httpRepository.Get<Auth0User[]>($"{ManagementApiUrl}/users?q={query}&search_engine=v3", authentication);

            return (users ?? new Auth0User[0]).Cast<IUser>().ToArray();
        }

        public async Task<bool> IsUserAdmin(string authenticationProviderId)
        {
            var user = await GetUserById(authenticationProviderId);

            // Reads the Permissions the user object exposes, not the active tenant's identity as
            // GetApplicationUserMetadata does. A missing user is never an admin.
            return user != null && user.Permissions != null && user.Permissions.Contains(AdministratorPermission);
        }

        /// <summary>
        /// Password grant against the token endpoint. A wrong password comes back from the
        /// service as 403 and surfaces as IgniteException("Forbidden").
        /// </summary>
        public async Task<AuthenticationToken> Login(string username, string password)
        {
            // Unlike the management token, this grant carries the user's own credentials plus the
            // configured audience and scope, so the token returned belongs to the user.
            var loginRequest = new LoginRequestMessage()
            {
                Audience = _options.Audience,
                ClientId = _options.ClientId,
                ClientSecret = _options.ClientSecret,
                GrantType = "password",
                Password = password,
                Scope = _options.Scope,
                Username = username
            };

            var token = await _httpRepository.Post<LoginRequestMessage, AuthenticationToken>($"{BaseUrl}/oauth/token", loginRequest);
            // A response without an access token throws rather than handing back an unusable
            // token.
            if (token == null || string.IsNullOrEmpty(token.AccessToken))
                throw new IgniteException("The sign-in service returned no access token.");

            return token;
        }

        /// <summary>
        /// Asks the sign-in service to email the user a password change link.
        /// </summary>
        public async Task SendResetPasswordEmail(string email)
        {
            // Posts to the public database-connection endpoint without a management token; the
            // configured connection names where the account lives. The response body is not read.
            await _httpRepository.Post<object>($"{BaseUrl}/dbconnections/change_password", new Dictionary<string, string>
            {
                { "client_id", _options.ClientId },
                { "email", email },
                { "connection", _options.Connection }
            });
        }

        /// <summary>
        /// Writes the user's permissions as its identity for the tenant; with changeMainIdentity
        /// the tenant becomes the active one instead and the identities stay as stored.
        /// </summary>
        public async Task<IUser> UpdateUser(string tenantId, IUser user, bool changeMainIdentity = false)
        {
            // The stored account is loaded first because the patch message is built from it. The
            // caller's user is merged in only when changeMainIdentity is false.
            var existingUser = (Auth0User)await GetUserById(user.AuthenticationProviderUserId);
            if (existingUser == null)
                throw new IgniteNotFoundException($"User {user.AuthenticationProviderUserId} was not found.");

            // Both branches pass the application's gov flag, not the one stored on the user.
            var message = changeMainIdentity
                ? Auth0UserUpdateMessage.CreateNew(tenantId, existingUser, IsGovUser)
                : Auth0UserUpdateMessage.CreateNew(tenantId, existingUser, user, IsGovUser);

            // Fetched after the read, since GetUserById already obtained its own token.
            string authentication = await GetManagementAuthentication();
            // Returns the account as the service sends it back after the patch.
            return await _httpRepository.Patch<Auth0UserUpdateMessage, Auth0User>($"{ManagementApiUrl}/users/{Uri.EscapeDataString(existingUser.AuthenticationProviderUserId)}", authentication, message);
        }

        public async Task<IUser> SwitchIdentity(string tenantId, string authenticationProviderUserId)
        {
            // The message is built from the stored account's current data; an unknown id throws
            // instead of creating anything.
            var existingUser = (Auth0User)await GetUserById(authenticationProviderUserId);
            if (existingUser == null)
                throw new IgniteNotFoundException($"User {authenticationProviderUserId} was not found.");

            var message = Auth0UserUpdateMessage.SwitchIdentity(tenantId, existingUser);

            string authentication = await GetManagementAuthentication();
            return await _httpRepository.Patch<Auth0UserUpdateMessage, Auth0User>($"{ManagementApiUrl}/users/{Uri.EscapeDataString(authenticationProviderUserId)}", authentication, message);
        }

        /// <summary>
        /// Client-credentials token for the management API, as an Authorization header value.
        /// </summary>
        private async Task<string> GetManagementAuthentication()
        {
            // Requested anew on every call, with nothing cached. So each management operation
            // makes at least two HTTP calls.
            var tokenRequest = new TokenRequestMessage()
            {
                Audience = $"{ManagementApiUrl}/",
                ClientId = _options.ClientId,
                ClientSecrect = _options.ClientSecret,
                GrantType = "client_credentials"
            };

            var token = await _httpRepository.Post<TokenRequestMessage, AuthenticationToken>($"{BaseUrl}/oauth/token", tokenRequest);
            if (token == null || string.IsNullOrEmpty(token.AccessToken))
                throw new IgniteException("The sign-in service returned no management token.");

            // Returned already prefixed for use as an Authorization header value.
            return $"Bearer {token.AccessToken}";
        }

        /// <summary>
        /// One entry of a role's permission list.
        /// </summary>
        private class RolePermission
        {
            /// <summary>
            /// Only permission_name is mapped from each entry; any other fields in the response are
            /// ignored.
            /// </summary>
            [JsonProperty("permission_name")]
            public string PermissionName { get; set; }
        }
    }
}
