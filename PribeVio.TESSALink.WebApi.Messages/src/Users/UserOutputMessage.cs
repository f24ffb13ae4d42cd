using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Users;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PribeVio.TESSALink.WebApi.Messages.Users
{
    /// <summary>
    /// Response shape of a user, with the permissions the sign-in provider gave when the user was
    /// read. The password is never part of it.
    /// </summary>
    public class UserOutputMessage : Message<UserOutputMessage>, IUserOutputMessage
    {
        [JsonProperty("addOnPermissions")]
        public string[] AddOnPermissions { get; set; }

        [JsonProperty("allPermissions")]
        public Dictionary<string, string[]> AllPermissions { get; set; }

        [JsonProperty("authenticationProviderUserId")]
        public string AuthenticationProviderUserId { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("employeeId")]
        public string EmployeeId { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("isBlocked")]
        public bool IsBlocked { get; set; }

        [JsonProperty("lastLogin")]
        public DateTime? LastLogin { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("loginCount")]
        public int? LoginCount { get; set; }

        /// <summary>
        /// Ignored, so Create never copies it from a user and it is never written to JSON.
        /// </summary>
        [JsonIgnore]
        public string Password { get; set; }

        [JsonProperty("permissions")]
        public string[] Permissions { get; set; }

        [JsonProperty("preferences")]
        public IdNameValueObject[] Preferences { get; set; }

        [JsonProperty("signatureImage")]
        public Attachment SignatureImage { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("tenantName")]
        public string TenantName { get; set; }

        [JsonProperty("userSettings")]
        public UserSettings UserSettings { get; set; }

        /// <summary>
        /// CreateNew copies every user field but not the id, so the stored id is set afterwards,
        /// with the tenant name.
        /// </summary>
        public User ToUser()
        {
            User user = User.CreateNew(TenantId, this);
            user.Id = Id;
            user.SetTenantName(TenantName);
            return user;
        }
    }
}
