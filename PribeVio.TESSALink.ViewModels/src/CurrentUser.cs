/*
 * Mutable record of the signed-in user that Json.NET reads and writes, except TenantName, which
 * stays out of JSON. Clear resets every field to signed-out defaults, HasScope tests a permission
 * against Scopes, and Update copies another user's values into this instance and returns the same
 * object.
 */
using System.Linq;
using Newtonsoft.Json;
using PribeVio.Ignite;

namespace PribeVio.TESSALink.ViewModels
{
    public class CurrentUser : ICurrentUser
    {
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty("authenticationProviderId")]
        public string AuthenticationProviderId { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("idToken")]
        public string IdToken { get; set; }

        [JsonProperty("isAdmin")]
        public bool IsAdmin { get; set; }

        [JsonProperty("isGovUser")]
        public bool IsGovUser { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("pictureUrl")]
        public string PictureUrl { get; set; }

        [JsonProperty("scopes")]
        public string[] Scopes { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        /// <summary>
        /// Never read from or written to JSON, so it is set only by direct assignment or copied by
        /// Update.
        /// </summary>
        [JsonIgnore]
        public string TenantName { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        public void Clear()
        {
            IsAdmin = false;
            Name = string.Empty;
            PictureUrl = string.Empty;
            // Scopes becomes null rather than an empty array, and HasScope then answers false for
            // every scope.
            Scopes = null;
            TenantId = string.Empty;
            UserId = string.Empty;
            Email = string.Empty;
            AuthenticationProviderId = string.Empty;
            IdToken = string.Empty;
            AccessToken = string.Empty;
            IsGovUser = false;
            TenantName = string.Empty;
        }

        public bool HasScope(string scope)
        {
            // A null Scopes yields false instead of throwing, and matching uses exact,
            // case-sensitive string equality.
            return Scopes != null && Scopes.Any(x => x == scope);
        }

        /// <summary>
        /// The argument must be a CurrentUser, because the casts throw InvalidCastException
        /// otherwise; a null argument throws on its first read. The Scopes array reference is
        /// shared with the source, not copied.
        /// </summary>
        public ICurrentUser Update(ICurrentUser currentUser)
        {
            IsAdmin = currentUser.IsAdmin;
            Name = currentUser.Name;
            PictureUrl = ((CurrentUser)currentUser).PictureUrl;
            Scopes = currentUser.Scopes;
            TenantId = currentUser.TenantId;
            UserId = ((CurrentUser)currentUser).UserId;
            Email = currentUser.Email;
            AuthenticationProviderId = currentUser.AuthenticationProviderId;
            IdToken = ((CurrentUser)currentUser).IdToken;
            AccessToken = ((CurrentUser)currentUser).AccessToken;
            IsGovUser = ((CurrentUser)currentUser).IsGovUser;
            TenantName = ((CurrentUser)currentUser).TenantName;

            return this;
        }
    }
}
