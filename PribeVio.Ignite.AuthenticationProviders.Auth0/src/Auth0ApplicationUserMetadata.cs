/*
 * Holds the signed-in user's id, email, name, active tenant, gov flag, admin flag, permissions and
 * tenant identities as the provider's claim reader fills them in. The setters are internal, so
 * only this assembly sets these values.
 */
using PribeVio.Ignite.Security;

namespace PribeVio.Ignite.AuthenticationProviders.Auth0
{
    /// <summary>
    /// The signed-in user as read by Auth0AuthenticationProvider from the token's claims.
    /// </summary>
    public class Auth0ApplicationUserMetadata : IApplicationUserMetadata
    {
        public string AuthenticationProviderUserId { get; internal set; }

        /// <summary>
        /// Holds the permissions of the identity for the active tenant, or the top-level
        /// app_metadata authorization when no identity matches.
        /// </summary>
        public ApplicationUserAuthorization Authorization { get; internal set; }

        public string Email { get; internal set; }

        public bool IsAdmin { get; internal set; }

        public bool IsGovUser { get; internal set; }

        public string Name { get; internal set; }

        public string TenantId { get; internal set; }

        public ApplicationUserIdentity[] UserIdentities { get; internal set; }
    }
}
