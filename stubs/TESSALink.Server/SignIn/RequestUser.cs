// Part of the stand-in for the app's backend: who the current request acts for.
using System.Linq;
using PribeVio.Ignite;

namespace TESSALink.Server.SignIn
{
    /// <summary>
    /// The signed-in user of a request, filled from the bearer token; requests without one (the
    /// hub, the seeding) act as the system.
    /// </summary>
    public class RequestUser : ICurrentUser
    {
        public string AuthenticationProviderId { get; set; } = "system";

        public string AccessToken { get; set; }

        public string Email { get; set; }

        public bool IsGovUser { get; set; }

        public bool IsAdmin { get; set; }

        public string Name { get; set; } = "System";

        public string[] Scopes { get; set; } = new string[0];

        public string TenantId { get; set; }

        public Account Account { get; private set; }

        public bool HasScope(string scope)
        {
            return Scopes != null && Scopes.Contains(scope);
        }

        public void SignIn(Account account, string accessToken)
        {
            Account = account;
            AccessToken = accessToken;
            AuthenticationProviderId = account.Sub;
            Email = account.Email;
            Name = account.Name;
            TenantId = account.TenantId;
            IsGovUser = account.IsGovUser;
            Scopes = account.CurrentPermissions;
        }
    }
}
