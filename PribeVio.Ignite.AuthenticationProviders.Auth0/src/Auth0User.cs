/*
 * Maps a user record from the identity provider, read with Newtonsoft.Json, onto the IUser shape,
 * and derives name parts, tenant and permissions from the nested ApplicationMetadata.
 * Newtonsoft.Json still fills the non-public setters of members marked JsonProperty. Members
 * marked JsonIgnore are neither read from nor written to JSON. The computed members FullName,
 * TenantId and UserIdentities are written out but always read back through ApplicationMetadata.
 * Permission lookups prefer the per-tenant UserIdentities list and fall back to the single
 * Authorization block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PribeVio.Ignite.Security;
using Newtonsoft.Json;

namespace PribeVio.Ignite.AuthenticationProviders.Auth0.Model
{
    public class Auth0User : IUser, IAggregateRoot
    {
        /// <summary>
        /// Identities starts as an empty array, so a user built in code, or JSON without an
        /// "identities" field, has no null array to guard against.
        /// </summary>
        public Auth0User()
        {
            this.Identities = new Auth0UserIdentity[0];
        }

        [JsonIgnore]
        public string[] AddOnPermissions { get; set; }

        /// <summary>
        /// Maps each tenant id to its permissions, e.g. identities {a:[p1]} and {b:[p2]} give
        /// {a:[p1], b:[p2]}. Two identities with the same TenantId, or a null key, make the
        /// dictionary build throw. Without identities, one entry is keyed by the active TenantId;
        /// without either source, the dictionary is empty.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string[]> AllPermissions
        {
            get
            {
                if(this.ApplicationMetadata != null && this.ApplicationMetadata.UserIdentities != null)
                    return this.ApplicationMetadata.UserIdentities.ToDictionary(x => x.TenantId, x => x.Permissions);
                else if(this.ApplicationMetadata != null && this.ApplicationMetadata.Authorization != null && this.ApplicationMetadata.Authorization.Permissions != null)
                    return new Dictionary<string, string[]>() { { this.ApplicationMetadata.TenantId, this.ApplicationMetadata.Authorization.Permissions } };
                else
                    return new Dictionary<string, string[]>();      
            }
        }

        [JsonProperty("app_metadata")]
        public Auth0UserApplicationMetadata ApplicationMetadata { get; internal set; }

        [JsonProperty("user_id")]
        public string AuthenticationProviderUserId { get; internal set; }

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; internal set; }

        [JsonIgnore]
        public string Description { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonIgnore]
        public string EmployeeId { get; internal set; }

        /// <summary>
        /// Splits Name on single spaces: "Ada King Lovelace" gives "Ada", a one-word name comes
        /// back whole, and a missing metadata block or empty name gives String.Empty.
        /// </summary>
        [JsonIgnore]
        public string FirstName
        {
            get
            {
                if(this.ApplicationMetadata != null && !String.IsNullOrEmpty(this.ApplicationMetadata?.Name))
                {
                    if(this.ApplicationMetadata?.Name.Split(' ').Length > 1)
                        return this.ApplicationMetadata?.Name.Split(' ')[0];
                    else
                        return this.ApplicationMetadata?.Name;
                }
                else
                    return String.Empty;
            }
        }

        /// <summary>
        /// Only serialized: a top-level "name" in incoming JSON is not stored, because the value
        /// always comes from ApplicationMetadata.Name.
        /// </summary>
        [JsonProperty("name")]
        public string FullName => this.ApplicationMetadata?.Name;

        [JsonIgnore]
        public string Id { get; internal set; }

        [JsonProperty("identities")]
        public Auth0UserIdentity[] Identities { get; internal set; }

        [JsonProperty("blocked")]
        public bool IsBlocked { get; internal set; }

        [JsonProperty("email_verified")]
        public bool? IsEmailVerified { get; internal set; }

        [JsonProperty("last_ip")]
        public string LastIpAddress { get; internal set; }

        [JsonProperty("last_login")]
        public DateTime? LastLogin { get; internal set; }

        /// <summary>
        /// Takes the last space-separated piece, so "Ada King Lovelace" gives "Lovelace"; middle
        /// pieces appear in neither FirstName nor LastName.
        /// </summary>
        [JsonIgnore]
        public string LastName
        {
            get
            {
                if(this.ApplicationMetadata != null && !String.IsNullOrEmpty(this.ApplicationMetadata.Name))
                {
                    if(this.ApplicationMetadata.Name.Split(' ').Length > 1)
                        return this.ApplicationMetadata.Name.Split(' ')[this.ApplicationMetadata.Name.Split(' ').Length - 1];
                    else
                        return this.ApplicationMetadata.Name;
                }
                else
                    return String.Empty;
            }
        } 

        [JsonProperty("logins_count")]
        public int? LoginCount { get; internal set; }

        [JsonProperty("nickname")]
        public string Nickname { get; internal set; }

        /// <summary>
        /// Always null, so this type never carries a password.
        /// </summary>
        public string Password => null;
        
        /// <summary>
        /// Returns the permissions of the identity whose TenantId equals the active
        /// ApplicationMetadata.TenantId, e.g. active "b" picks b's list. No match gives an empty
        /// array. A non-null but empty identity list also gives an empty array and does not fall
        /// back to Authorization.
        /// </summary>
        [JsonIgnore]
        public string[] Permissions
        {
            get
            {
                if(this.ApplicationMetadata != null && this.ApplicationMetadata.UserIdentities != null)
                    return this.ApplicationMetadata.UserIdentities?.FirstOrDefault(n => n.TenantId == this.ApplicationMetadata?.TenantId)?.Permissions ?? new string[0];
                else if(this.ApplicationMetadata != null && this.ApplicationMetadata.Authorization != null && this.ApplicationMetadata.Authorization.Permissions != null)
                    return this.ApplicationMetadata.Authorization.Permissions;
                else
                    return new string[0];
            }
        }

        [JsonProperty("picture")]
        public string Picture { get; internal set; }

        public IdNameValueObject[] Preferences { get; internal set; }

        [JsonIgnore]
        public Attachment SignatureImage { get; internal set; }

        public string[] SubscribedChannels { get; internal set; }

        [JsonProperty("tenantId")]
        public string TenantId => this.ApplicationMetadata?.TenantId;

        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; internal set; }

        [JsonProperty("userIdentities")]
        public ApplicationUserIdentity[] UserIdentities => this.ApplicationMetadata?.UserIdentities;

        [JsonProperty("user_metadata")]
        public Auth0UserMetadata UserMetadata { get; internal set; }

        [JsonIgnore]
        public UserSettings UserSettings { get; internal set; }
    }

    /// <summary>
    /// Has no members, so it serializes as an empty JSON object.
    /// </summary>
    public class Auth0UserMetadata
    {  

    }
}
