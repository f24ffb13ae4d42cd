namespace PribeVio.Ignite.AuthenticationProviders.Auth0
{
    /// <summary>
    /// Bound from the configuration section named after this class. Domain is the sign-in
    /// service's host ("login.example"), reached over HTTPS.
    /// </summary>
    public class Auth0AuthenticationProviderOptions
    {
        /// <summary>
        /// API audience asked for when a user signs in with a password.
        /// </summary>
        public string Audience { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        /// <summary>
        /// Database connection that holds the users' passwords.
        /// </summary>
        public string Connection { get; set; } = "Username-Password-Authentication";

        public string Domain { get; set; }

        public string Scope { get; set; } = "openid profile email";
    }
}
