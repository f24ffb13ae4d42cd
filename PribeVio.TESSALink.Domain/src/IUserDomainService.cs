namespace PribeVio.TESSALink.Domain
{
    using global::IdentityModel.OidcClient.Results;
    using PribeVio.Ignite;
    using PribeVio.Ignite.Search;
    using PribeVio.Ignite.Security;
    using System.Threading.Tasks;

    /// <summary>
    /// User domain service contract
    /// </summary>
    public interface IUserDomainService : IDomainService
    {
        /// <summary>
        /// Blocks the specified tenant id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The id.</param>
        /// <param name="isBlocked">if set to <c>true</c> [is blocked].</param>
        /// <returns></returns>
        Task<IUser> Block(string tenantId, string id, bool isBlocked);

        /// <summary>
        /// Changes the password.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The id.</param>
        /// <param name="newPassword">The new password.</param>
        /// <returns></returns>
        Task ChangePassword(string tenantId, string id, string newPassword);

        /// <summary>
        /// Creates the new.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="user">The user.</param>
        /// <param name="verifyEmail">if set to <c>true</c> [verify email].</param>
        /// <param name="sendPasswordResetEmail">The send password reset email.</param>
        /// <returns></returns>
        Task<IUser> CreateNew(string tenantId, IUser user, bool verifyEmail = false, bool sendPasswordResetEmail = true);

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <returns></returns>
        Task<IUser[]> GetAll(string tenantId);

        /// <summary>
        /// Gets the authentication users.
        /// </summary>
        /// <param name="tenantIds">The tenant ids.</param>
        /// <returns></returns>
        Task<IUser[]> GetAuthUsers(string[] tenantIds);

        /// <summary>
        /// Gets the by authentication provider user id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="authenticationProviderUserId">The authentication provider user id.</param>
        /// <param name="hasImpersonatePermission">if set to <c>true</c> [has impersonate permission].</param>
        /// <returns></returns>
        Task<IUser> GetByAuthenticationProviderUserId(string tenantId, string authenticationProviderUserId, bool hasImpersonatePermission = false);

        /// <summary>
        /// Gets the by email.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="emailAddress">The email address.</param>
        /// <returns></returns>
        Task<IUser> GetByEmail(string tenantId, string emailAddress);

        /// <summary>
        /// Gets the by id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        Task<IUser> GetById(string tenantId, string id);

        /// <summary>
        /// Gets the licensed users.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="permission">The permission.</param>
        /// <returns></returns>
        Task<IUser[]> GetLicensedUsers(string tenantId, string permission);

        /// <summary>
        /// Gets the role permissions.
        /// </summary>
        /// <param name="roleId">The role id.</param>
        /// <returns></returns>
        Task<string[]> GetRolePermissions(string roleId);

        /// <summary>
        /// Gets the signature.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="userId">The user id.</param>
        /// <returns></returns>
        Task<byte[]> GetSignature(string tenantId, string userId);

        /// <summary>
        /// Gets the user information.
        /// </summary>
        /// <param name="accessToken">The access token.</param>
        /// <returns></returns>
        Task<UserInfoResult> GetUserInfo(string accessToken);

        /// <summary>
        /// Impersonates the specified authentication provider user id.
        /// </summary>
        /// <param name="authenticationProviderUserId">The authentication provider user id.</param>
        /// <param name="newTenantId">The new tenant id.</param>
        /// <returns></returns>
        Task<IUser> Impersonate(string authenticationProviderUserId, string newTenantId);

        /// <summary>
        /// Determines whether [is user admin] [the specified tenant id].
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="authenticationProviderUserId">The authentication provider user id.</param>
        /// <returns></returns>
        Task<bool> IsUserAdmin(string tenantId, string authenticationProviderUserId);

        /// <summary>
        /// Logins the specified email.
        /// </summary>
        /// <param name="email">The email.</param>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        Task<AuthenticationToken> Login(string email, string password);

        /// <summary>
        /// Removes the by authentication provider user id.
        /// </summary>
        /// <param name="tenatId">The tenat id.</param>
        /// <param name="authenticationProviderUserId">The authentication provider user id.</param>
        /// <returns></returns>
        Task RemoveByAuthenticationProviderUserId(string tenatId, string authenticationProviderUserId);

        /// <summary>
        /// Removes the by id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        Task RemoveById(string tenantId, string id);

        /// <summary>
        /// Removes the by tenant id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <returns></returns>
        Task RemoveByTenantId(string tenantId);

        /// <summary>
        /// Search.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <param name="recursive">if set to <c>true</c> [recursive].</param>
        /// <returns></returns>
        Task<IUser[]> Search(string tenantId, ISearchCriteria<Model.Users.User> searchCriteria, bool recursive = false);

        /// <summary>
        /// Sends the reset password email.
        /// </summary>
        /// <param name="email">The email.</param>
        /// <returns></returns>
        Task SendResetPasswordEmail(string email);

        /// <summary>
        /// Switches the identity.
        /// </summary>
        /// <param name="authenticationProviderUserId">The authentication provider user id.</param>
        /// <param name="newTenantId">The new tenant id.</param>
        /// <returns></returns>
        Task<IUser> SwitchIdentity(string authenticationProviderUserId, string newTenantId);

        /// <summary>
        /// Updates the specified tenant id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The id.</param>
        /// <param name="user">The user.</param>
        /// <param name="updatePermissions">The update Permissions.</param>
        /// <returns></returns>
        Task<IUser> Update(string tenantId, string id, IUser user, bool updatePermissions = true);
    }
}
