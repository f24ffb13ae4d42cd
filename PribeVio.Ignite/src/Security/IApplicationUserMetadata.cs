namespace PribeVio.Ignite.Security
{
    /// <summary>
    /// Identity and permission data for the signed-in user, built from the authentication provider.
    /// </summary>
    public interface IApplicationUserMetadata
    {
        /// <summary>
        /// The unique user identifier from the authentication provider.
        /// </summary>
        string AuthenticationProviderUserId { get; }

        ApplicationUserAuthorization Authorization { get; }

        string Email { get; }

        bool IsAdmin { get; }

        bool IsGovUser { get; }

        string Name { get; }

        string TenantId { get; }

        /// <summary>
        /// A user can have several linked identities; SwitchIdentity chooses which one is the main
        /// identity.
        /// </summary>
        ApplicationUserIdentity[] UserIdentities { get; }
    }
}
