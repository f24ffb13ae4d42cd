/*
 * Declares the operations an authentication provider must support: creating, updating, deleting
 * and finding users, password changes, reset emails and links, login returning a token, reading a
 * claims principal's metadata, role lookups and permission lookups. Users are keyed by the
 * provider's own user identifier, in most calls alongside a tenant identifier.
 */
using System.Security.Claims;
using System.Threading.Tasks;

namespace PribeVio.Ignite.Security
{
    public interface IAuthenticationProvider
    {
        Task ChangePassword(string authenticationProviderUserId, string newPassword);

        /// <summary>
        /// verifyEmail and sendResetPasswordEmail both default to true, so callers must opt out
        /// explicitly.
        /// </summary>
        Task<string> CreateUser(string tenantId, IUser user, bool verifyEmail = true,
            bool sendResetPasswordEmail = true);

        Task DeleteUser(string tenantId, string authenticationProviderUserId);

        Task<string> GenerateResetPasswordLink(string email);

        Task<IApplicationUserMetadata> GetApplicationUserMetadata(ClaimsPrincipal claimsPrincipal);

        /// <summary>
        /// pageSize defaults to 100 and pageNumber to 0.
        /// </summary>
        Task<string[]> GetAuth0UserIds(int pageSize = 100, int pageNumber = 0);

        Task<string[]> GetPermissions(string tenantId, string authenticationProviderUserId);

        Task<string[]> GetRolePermissions(string roleId);

        Task<string[]> GetRoleUsers(string roleId);

        Task<IUser> GetUserByEmail(string email);

        Task<IUser> GetUserById(string authenticationProviderUserId);

        Task<IUser[]> GetUsersByTenantId(string tenantId);

        Task<bool> IsUserAdmin(string authenticationProviderId);

        Task<AuthenticationToken> Login(string username, string password);

        Task SendResetPasswordEmail(string email);

        /// <summary>
        /// changeMainIdentity defaults to false unless the caller passes true.
        /// </summary>
        Task<IUser> UpdateUser(string tenantId, IUser user, bool changeMainIdentity = false);

        /// <summary>
        /// Switches the main user identity to a linked one.
        /// </summary>
        /// <param name="tenantId">The user's tenant identifier</param>
        /// <param name="authenticationProviderUserId">The linked authentication provider user identifier</param>
        Task<IUser> SwitchIdentity(string tenantId, string authenticationProviderUserId);
    }
}
