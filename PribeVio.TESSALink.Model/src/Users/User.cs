using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.Users
{
    /// <summary>
    /// A user of a tenant as the application stores it: name, e-mail, signature and list
    /// preferences, and the link to the sign-in provider's account. Permissions come from the
    /// sign-in provider when the user is read; add-on permissions name the licences assigned to
    /// the user.
    /// </summary>
    [SynchronizationMetadata]
    public class User : DomainEntity, IUser, IAggregateRoot
    {
        private string[] _addOnPermissions;
        private string _authenticationProviderUserId;
        private string _description;
        private string _email;
        private string _employeeId;
        private string _firstName;
        private bool _isBlocked;
        private DateTime? _lastLogin;
        private string _lastName;
        private int? _loginCount;
        private string _password;
        private string[] _permissions;
        private IdNameValueObject[] _preferences;
        private Attachment _signatureImage;
        private string _tenantId;
        private UserSettings _userSettings;

        /// <summary>
        /// Protected so that imports can derive from it; other callers use CreateNew.
        /// </summary>
        protected User() : base()
        {
            AddOnPermissions = new string[0];
            Permissions = new string[0];
            Preferences = new IdNameValueObject[0];
        }

        [JsonProperty("addOnPermissions")]
        public string[] AddOnPermissions
        {
            get { return _addOnPermissions; }
            set { SetProperty(ref _addOnPermissions, value); }
        }

        /// <summary>
        /// The user's permissions keyed by the user's tenant.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string[]> AllPermissions
        {
            get { return new Dictionary<string, string[]>() { [TenantId ?? string.Empty] = Permissions ?? new string[0] }; }
        }

        [JsonProperty("authenticationProviderUserId")]
        public string AuthenticationProviderUserId
        {
            get { return _authenticationProviderUserId; }
            set { SetProperty(ref _authenticationProviderUserId, value); }
        }

        [JsonProperty("description")]
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        [JsonProperty("email")]
        public string Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }

        [JsonProperty("employeeId")]
        public string EmployeeId
        {
            get { return _employeeId; }
            set { SetProperty(ref _employeeId, value); }
        }

        [JsonProperty("firstName")]
        public string FirstName
        {
            get { return _firstName; }
            set { SetProperty(ref _firstName, value); }
        }

        [JsonProperty("isBlocked")]
        public bool IsBlocked
        {
            get { return _isBlocked; }
            set { SetProperty(ref _isBlocked, value); }
        }

        [JsonProperty("lastLogin")]
        public DateTime? LastLogin
        {
            get { return _lastLogin; }
            set { SetProperty(ref _lastLogin, value); }
        }

        [JsonProperty("lastName")]
        public string LastName
        {
            get { return _lastName; }
            set { SetProperty(ref _lastName, value); }
        }

        [JsonProperty("loginCount")]
        public int? LoginCount
        {
            get { return _loginCount; }
            set { SetProperty(ref _loginCount, value); }
        }

        /// <summary>
        /// Only carried on the way to the sign-in provider when an account is created; never
        /// stored.
        /// </summary>
        [JsonIgnore]
        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        /// <summary>
        /// Filled from the sign-in provider when the user is read; not stored.
        /// </summary>
        [JsonIgnore]
        public string[] Permissions
        {
            get { return _permissions; }
            set { SetProperty(ref _permissions, value); }
        }

        /// <summary>
        /// Saved list filters (e.g. a default owner or location), each an id and a value.
        /// </summary>
        [JsonProperty("preferences")]
        public IdNameValueObject[] Preferences
        {
            get { return _preferences; }
            set { SetProperty(ref _preferences, value); }
        }

        [JsonProperty("signatureImage")]
        public Attachment SignatureImage
        {
            get { return _signatureImage; }
            set { SetProperty(ref _signatureImage, value); }
        }

        [Required]
        [JsonProperty("tenantId")]
        [ReferencedDomainEntity(typeof(Tenant))]
        public new string TenantId
        {
            get { return _tenantId; }
            set { SetProperty(ref _tenantId, value); }
        }

        [JsonProperty("userSettings")]
        public UserSettings UserSettings
        {
            get { return _userSettings; }
            set { SetProperty(ref _userSettings, value); }
        }

        /// <summary>
        /// Copies another user (e.g. one read from the sign-in provider) into the given tenant. The
        /// id is not copied: the repository gives one when the user is added.
        /// </summary>
        public static User CreateNew(string tenantId, IUser user)
        {
            if (user == null)
            {
                throw new TESSALinkException(nameof(user));
            }

            var newUser = new User()
            {
                AuthenticationProviderUserId = user.AuthenticationProviderUserId,
                EmployeeId = user.EmployeeId,
                IsBlocked = user.IsBlocked,
                LastLogin = user.LastLogin,
                LoginCount = user.LoginCount,
                Password = user.Password,
                UserSettings = user.UserSettings
            };

            return newUser
                .SetTenantId(tenantId)
                .SetDetails(user)
                .SetPermissions(user.Permissions);
        }

        public User SetAuthenticationProviderUserId(string authenticationProviderUserId)
        {
            AuthenticationProviderUserId = authenticationProviderUserId;
            return this;
        }

        public User SetIsBlocked(bool isBlocked)
        {
            IsBlocked = isBlocked;
            return this;
        }

        /// <summary>
        /// Null is stored as an empty list.
        /// </summary>
        public User SetPermissions(string[] permissions)
        {
            Permissions = permissions ?? new string[0];
            return this;
        }

        /// <summary>
        /// Moves the user to another tenant, e.g. when an administrator switches identity.
        /// </summary>
        public User SetTenantId(string tenantId)
        {
            TenantId = tenantId;
            return this;
        }

        /// <summary>
        /// Takes name, e-mail, description, add-on permissions, preferences and signature from the
        /// given user. Tenant, sign-in account, blocking and permissions stay as they were.
        /// </summary>
        public User Update(IUser user)
        {
            if (user == null)
            {
                throw new TESSALinkException(nameof(user));
            }

            return SetDetails(user);
        }

        private User SetDetails(IUser user)
        {
            AddOnPermissions = user.AddOnPermissions ?? new string[0];
            Description = user.Description;
            Email = user.Email;
            FirstName = user.FirstName;
            LastName = user.LastName;
            Preferences = user.Preferences ?? new IdNameValueObject[0];
            SignatureImage = user.SignatureImage;
            return this;
        }
    }
}
