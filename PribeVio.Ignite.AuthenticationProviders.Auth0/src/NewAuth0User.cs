/*
 * Builds the body for creating a user from an IUser: metadata with one identity for the given
 * tenant, plus connection, email, display name and password. The constructor is internal, so
 * CreateNew is the way to build one outside this assembly.
 */
using System;
using PribeVio.Ignite.Security;
using Newtonsoft.Json;

namespace PribeVio.Ignite.AuthenticationProviders.Auth0.Model
{
    public class NewAuth0User
    {
        internal NewAuth0User()
        {
            ApplicationMetadata = new Auth0UserApplicationMetadata();
            UserMetadata = new Auth0UserMetadata();
        }

        [JsonProperty("app_metadata")]
        public Auth0UserApplicationMetadata ApplicationMetadata { get; internal set; }

        [JsonProperty("connection")]
        public string Connection { get; internal set; }

        [JsonProperty("email")]
        public string EmailAddress { get; internal set; }

        [JsonProperty("email_verified")]
        public bool? IsEmailVerified { get; internal set; }

        [JsonProperty("name")]
        public string Name { get; internal set; }

        [JsonProperty("password")]
        public string Password { get; internal set; }

        [JsonProperty("user_metadata")]
        public Auth0UserMetadata UserMetadata { get; internal set; }

        [JsonProperty("verify_email")]
        public bool? VerifyEmail { get; internal set; }

        /// <summary>
        /// The metadata Name is "First Last" while the top-level name is the email. IsEmailVerified
        /// is the inverse of verifyEmail, so true marks the address unverified and asks for
        /// verification. A null or empty user password is replaced by a random GUID string, and a
        /// null connection becomes "Username-Password-Authentication".
        /// </summary>
        public static NewAuth0User CreateNew(string tenantId, IUser user, bool verifyEmail, bool isGovUser, string connection = null) => new NewAuth0User()
        {
            ApplicationMetadata = new Auth0UserApplicationMetadata() { TenantId = tenantId, Name = $"{user.FirstName} {user.LastName}", UserIdentities = new[] { new ApplicationUserIdentity() { Permissions = user.Permissions, TenantId = tenantId, IsGovUser = isGovUser } }, IsGovUser = isGovUser },
            Connection = connection ?? "Username-Password-Authentication",
            EmailAddress = user.Email,
            IsEmailVerified = !verifyEmail,
            Name = user.Email,
            Password = !String.IsNullOrEmpty(user.Password)?user.Password:Guid.NewGuid().ToString(),
            UserMetadata = new Auth0UserMetadata(),
            VerifyEmail = verifyEmail
        };

    }
}
