/*
 * Holds one stored user profile as a Newtonsoft.Json object: tokens, PIN, accepted EULA,
 * synchronization progress, synchronized tenants, active tenant and the profile's file name, each
 * written under the camelCase key in its JsonProperty attribute.
 */
namespace PribeVio.TESSALink.ViewModels.UserProfiles
{
    using PribeVio.Ignite;
    using PribeVio.Ignite.Synchronization.Client;
    using PribeVio.TESSALink.ViewModels.Login;
    using Newtonsoft.Json;

    public class UserProfile
    {
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty("authenticationProviderId")]
        public string AuthenticationProviderId { get; set; }

        [JsonProperty("eulaAgreement")]
        public EulaAgreement EulaAgreement { get; set; }

        /// <summary>
        /// The attribute gives no name, so this value is written under the key
        /// "HasEverSynchronizedData", not in camelCase like the others.
        /// </summary>
        [JsonProperty()]
        public bool HasEverSynchronizedData { get; set; }

        [JsonProperty("idToken")]
        public string IdToken { get; set; }

        [JsonProperty("pin")]
        public string Pin { get; set; }

        [JsonProperty("synchronizationCurrentChangeId")]
        public string SynchronizationCurrentChangeId { get; set; }

        [JsonProperty("synchronizationCurrentOperation")]
        public SynchronizationCurrentOperation SynchronizationCurrentOperation { get; set; }

        [JsonProperty("synchronizedTenants")]
        public string[] SynchronizedTenants { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        /// <summary>
        /// UserProfileViewModel uses this value, not object identity, to find a deleted profile in
        /// its list.
        /// </summary>
        [JsonProperty("userProfileFileName")]
        public string UserProfileFileName { get; set; }

        [JsonProperty("tenant")]
        public IdNameValueObject Tenant { get; set; }
    }
}
