/*
 * Declares the store for user profiles: lookup by tenant and authentication provider id, listing,
 * saving, deleting and updating legacy profiles.
 */
using IdentityModel.OidcClient;
using PribeVio.Ignite;
using PribeVio.TESSALink.ViewModels.UserProfiles;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public interface IUserProfileService
    {
        Task<UserProfile> DeleteUserProfile(UserProfile userProfile);
        UserProfile GetProfile(string tenantId, string authenticationProviderId);
        UserProfile[] GetProfiles();
        Task SaveLocalUserProfile(UserProfile userProfile);
        /// <summary>
        /// Takes the current user and the OpenID Connect login result, with a pin that defaults to
        /// null when omitted, and reports its outcome as a bool.
        /// </summary>
        Task<bool> SaveUserProfile(ICurrentUser currentUser, LoginResult loginResult, string pin = null);
        Task UpdateLegacyProfile(UserProfile userProfile);
    }
}
