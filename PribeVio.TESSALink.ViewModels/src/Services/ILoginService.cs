/*
 * Declares the login contract, with both online and offline paths, and exposes the last
 * LoginResult type from the OpenID Connect client library.
 */
using IdentityModel.OidcClient;
using PribeVio.Ignite;
using PribeVio.TESSALink.ViewModels.Login;
using PribeVio.TESSALink.ViewModels.UserProfiles;
using System;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public interface ILoginService
    {
        /// <summary>
        /// Both events are plain Action delegates, so subscribers receive no arguments and must
        /// read LoginResult themselves.
        /// </summary>
        event Action LoggingIn;
        event Action LoginComplete;

        LoginResult LoginResult { get; }

        /// <summary>
        /// Because of params, any number of tenant ids may follow the provider id, including none.
        /// </summary>
        void AddSynchronizedTenants(string authenticationProviderId, params string[] synchronizedTenants);
        bool CanLoginOffline();
        Task<LoginAttempt> Login();
        Task<LoginAttempt> LoginOffline(ICurrentUser currentUser);
        Task<LoginResult> LoginOnline();
        Task<bool> OfflineLogin(UserProfile userProfile);
        Task<bool> OfflineLogin();
        Task<bool> OnlineLogin();
    }
}
