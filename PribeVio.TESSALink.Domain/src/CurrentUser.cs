namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;

    using Newtonsoft.Json;

    using System.Linq;

    /// <summary>
    /// Represents the current user of the application.
    /// </summary>
    public class CurrentUser : ICurrentUser
    {
        /// <summary>
        /// Gets or sets the access token for authentication.
        /// </summary>
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Gets or sets the ID of the authentication provider.
        /// </summary>
        [JsonProperty("authenticationProviderId")]
        public string AuthenticationProviderId { get; set; }

        /// <summary>
        /// Gets or sets the email of the user.
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets the ID token for authentication.
        /// </summary>
        [JsonProperty("idToken")]
        public string IdToken { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is an administrator.
        /// </summary>
        [JsonProperty("isAdmin")]
        public bool IsAdmin { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is a government user.
        /// </summary>
        [JsonProperty("isGovUser")]
        public bool IsGovUser { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the URL of the user's picture.
        /// </summary>
        [JsonProperty("pictureUrl")]
        public string PictureUrl { get; set; }

        /// <summary>
        /// Gets or sets the scopes assigned to the user.
        /// </summary>
        [JsonProperty("scopes")]
        public string[] Scopes { get; set; }

        /// <summary>
        /// Gets or sets the ID of the tenant.
        /// </summary>
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        /// <summary>
        /// Gets or sets the user ID.
        /// </summary>
        [JsonProperty("userId")]
        public string UserId { get; set; }

        /// <summary>
        /// Checks if the user has a specific scope.
        /// </summary>
        /// <param name="scope">The scope to check.</param>
        /// <returns>True if the user has the specified scope; otherwise, false.</returns>
        public bool HasScope(string scope)
        {
            // Throws if Scopes is null, which it is until set or deserialized with a "scopes"
            // value. Matching is exact and case-sensitive.
            return Scopes.Any(x => x == scope);
        }

        /// <summary>
        /// Updates the current user with the information from another user.
        /// </summary>
        /// <param name="currentUser">The user to update from.</param>
        /// <returns>The updated user.</returns>
        public ICurrentUser Update(ICurrentUser currentUser)
        {
            // Every field is replaced, including tokens, so a null in the source clears the value
            // held here. Scopes is shared by reference, not copied.
            IsAdmin = currentUser.IsAdmin;
            Name = currentUser.Name;
            // The casts require the argument to be a concrete CurrentUser; any other ICurrentUser
            // implementation throws InvalidCastException here, after the earlier fields have
            // already been overwritten.
            PictureUrl = ((CurrentUser)currentUser).PictureUrl;
            Scopes = currentUser.Scopes;
            TenantId = currentUser.TenantId;
            UserId = ((CurrentUser)currentUser).UserId;
            Email = currentUser.Email;
            AuthenticationProviderId = currentUser.AuthenticationProviderId;
            IdToken = ((CurrentUser)currentUser).IdToken;
            AccessToken = ((CurrentUser)currentUser).AccessToken;
            IsGovUser = ((CurrentUser)currentUser).IsGovUser;
            return this;
        }
    }
}
