// Part of the stand-in for the app's sign-in service: one user who can sign in.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TESSALink.Server.SignIn
{
    /// <summary>
    /// A user of the sign-in service, read from the seed file: the password the password grant
    /// checks and what /userinfo tells about the user.
    /// </summary>
    public class Account
    {
        [JsonProperty("sub")]
        public string Sub { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("picture")]
        public string Picture { get; set; }

        /// <summary>
        /// The tenant the user signs in to; switchIdentity moves it to another of the identities.
        /// </summary>
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("isGovUser")]
        public bool IsGovUser { get; set; }

        /// <summary>
        /// The permissions of a user without identities (app_metadata.authorization.permissions).
        /// </summary>
        [JsonProperty("permissions")]
        public string[] Permissions { get; set; }

        [JsonProperty("identities")]
        public AccountIdentity[] Identities { get; set; }

        /// <summary>
        /// The permissions that hold in the current tenant: those of the matching identity, else
        /// the user's own.
        /// </summary>
        public string[] CurrentPermissions
        {
            get
            {
                if (Identities != null)
                {
                    foreach (AccountIdentity identity in Identities)
                    {
                        if (identity.TenantId == TenantId)
                        {
                            return identity.Permissions ?? new string[0];
                        }
                    }

                    return new string[0];
                }

                return Permissions ?? new string[0];
            }
        }

        /// <summary>
        /// The app-metadata claim value, in the shape the app's CurrentUserBuilder reads.
        /// </summary>
        public JObject BuildAppMetadata()
        {
            var metadata = new JObject
            {
                ["tenantId"] = TenantId,
                ["isGovUser"] = IsGovUser,
                ["name"] = Name,
                ["email"] = Email,
                ["authorization"] = new JObject { ["permissions"] = new JArray(Permissions ?? new string[0]) }
            };

            if (Identities != null)
            {
                var identities = new JArray();
                foreach (AccountIdentity identity in Identities)
                {
                    identities.Add(new JObject
                    {
                        ["tenantId"] = identity.TenantId,
                        ["permissions"] = new JArray(identity.Permissions ?? new string[0]),
                        ["isGovUser"] = identity.IsGovUser,
                        ["lastLogin"] = identity.LastLogin
                    });
                }

                metadata["userIdentities"] = identities;
            }

            return metadata;
        }
    }

    public class AccountIdentity
    {
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("permissions")]
        public string[] Permissions { get; set; }

        [JsonProperty("isGovUser")]
        public bool IsGovUser { get; set; }

        [JsonProperty("lastLogin")]
        public System.DateTime? LastLogin { get; set; }
    }
}
