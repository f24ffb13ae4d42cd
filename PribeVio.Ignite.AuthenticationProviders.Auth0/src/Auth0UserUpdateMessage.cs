/*
 * Builds the body of a user update from a fetched Auth0User, carrying app_metadata, email, the
 * blocked flag and an empty user_metadata. Each factory puts existingUser's own
 * ApplicationMetadata object into the message, so its edits also show on existingUser. The first
 * CreateNew sets one tenant's permissions in the identity list. The second CreateNew only changes
 * the active tenant and flag. SwitchIdentity makes an identity already in the list active.
 */
using System;
using System.Linq;
using PribeVio.Ignite.Security;
using Newtonsoft.Json;

namespace PribeVio.Ignite.AuthenticationProviders.Auth0.Model
{
    public class Auth0UserUpdateMessage
    {
        /// <summary>
        /// The constructor is internal, so the static factories are the way to build a message
        /// outside this assembly; their initializers replace both defaults.
        /// </summary>
        internal Auth0UserUpdateMessage() 
        {
            ApplicationMetadata = new Auth0UserApplicationMetadata();
            UserMetadata = new Auth0UserMetadata();
        }

        [JsonProperty("app_metadata")]
        public Auth0UserApplicationMetadata ApplicationMetadata { get; internal set; }

        [JsonProperty("email")]
        public string EmailAddress { get; internal set; }

        [JsonProperty("blocked")]
        public bool IsBlocked { get; internal set; }

        [JsonProperty("user_metadata")]
        public Auth0UserMetadata UserMetadata { get; internal set; }

        /// <summary>
        /// existingUser.ApplicationMetadata must be non-null, because it is dereferenced right
        /// after the copy.
        /// </summary>
        public static Auth0UserUpdateMessage CreateNew(string tenantId, Auth0User existingUser, IUser user, bool isGovUser)
        {
            var message = new Auth0UserUpdateMessage()
            {
                ApplicationMetadata = existingUser.ApplicationMetadata,
                EmailAddress = existingUser.Email,
                UserMetadata = new Auth0UserMetadata(),
                IsBlocked = existingUser.IsBlocked
            };

            // Migrates an older profile: its authorization permissions become the first per-tenant
            // identity. A profile with neither identities nor authorization gets empty
            // permissions here.
            if(message.ApplicationMetadata.UserIdentities == null || message.ApplicationMetadata.UserIdentities.Length == 0)
                message.ApplicationMetadata.UserIdentities = new[] { new ApplicationUserIdentity() { Permissions = message.ApplicationMetadata.Authorization?.Permissions ?? new string[0], TenantId = message.ApplicationMetadata.TenantId, IsGovUser = message.ApplicationMetadata.IsGovUser, LastLogin = DateTime.UtcNow } };

            // When the given user's permissions include ExecuteImpersonate, the first identity is
            // overwritten in place, so the list keeps its length and the other tenants stay
            // untouched.
            if(user.Permissions.Any(n => n == GlobalPermission.ExecuteImpersonate))
            {
                message.ApplicationMetadata.UserIdentities.First().TenantId = tenantId;
                message.ApplicationMetadata.UserIdentities.First().Permissions = user.Permissions;
                message.ApplicationMetadata.UserIdentities.First().IsGovUser = isGovUser;
            }
            else
            {
                // Drops any identity for tenantId and then appends the new one, so each tenant
                // appears once: [a, c] with "b" becomes [a, b, c] after sorting, and with "a" the
                // old a is replaced.
                var newIdentities = message.ApplicationMetadata.UserIdentities.Where(n => n.TenantId != tenantId).ToList();
                newIdentities.Add(new ApplicationUserIdentity() { Permissions = user.Permissions, TenantId = tenantId, IsGovUser = isGovUser });
                
                message.ApplicationMetadata.UserIdentities = newIdentities.OrderBy(n => n.TenantId).ToArray();
            }

            // Clearing Authorization leaves UserIdentities as the only permission source, so
            // Auth0User.Permissions no longer uses its fallback.
            if(message.ApplicationMetadata.Authorization != null)
                message.ApplicationMetadata.Authorization = null;

            return message;
        }

        /// <summary>
        /// Identities are left alone, so if tenantId has no entry in UserIdentities, the user's
        /// Permissions then resolve to an empty array.
        /// </summary>
        public static Auth0UserUpdateMessage CreateNew(string tenantId, Auth0User existingUser, bool isGovUser)
        {
            var message = new Auth0UserUpdateMessage()
            {
                ApplicationMetadata = existingUser.ApplicationMetadata,
                EmailAddress = existingUser.Email,
                UserMetadata = new Auth0UserMetadata(),
                IsBlocked = existingUser.IsBlocked
            };

            message.ApplicationMetadata.TenantId = tenantId;
            message.ApplicationMetadata.IsGovUser = isGovUser;

            return message;
        }
        
        /// <summary>
        /// Makes an existing identity active: with identities [a, b] and "b", index 1 is found,
        /// TenantId and IsGovUser are copied from b, and b.LastLogin is stamped with UTC now. An
        /// unknown tenant returns the metadata unchanged.
        /// </summary>
        public static Auth0UserUpdateMessage SwitchIdentity(string tenantId, Auth0User existingUser)
        {
            var message = new Auth0UserUpdateMessage()
            {
                ApplicationMetadata = existingUser.ApplicationMetadata,
                EmailAddress = existingUser.Email,
                UserMetadata = new Auth0UserMetadata(),
                IsBlocked = existingUser.IsBlocked
            };

            // A null metadata block or identity list becomes an empty array, so FindIndex returns
            // -1 and the branch below is skipped.
            var index = (message.ApplicationMetadata?.UserIdentities ?? new ApplicationUserIdentity[0]).ToList().FindIndex(n => n.TenantId == tenantId);

            if(index >= 0)
            {
                message.ApplicationMetadata.TenantId = message.ApplicationMetadata.UserIdentities[index].TenantId;
                message.ApplicationMetadata.IsGovUser = message.ApplicationMetadata.UserIdentities[index].IsGovUser;
                message.ApplicationMetadata.UserIdentities[index].LastLogin = DateTime.UtcNow;
            }

            return message;
        }
    }
}
