using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.Licenses
{
    /// <summary>
    /// A licence for one add-on permission (e.g. "add-on:safety"), owned by a tenant and assigned
    /// to at most one user. A registered licence is bound to the hardware id of the device it was
    /// registered on, carries the key issued at registration and the time the device last
    /// reported in.
    /// </summary>
    public class License : DomainEntity, ILicense, IAggregateRoot
    {
        private string[] _allowedIPList;
        private string _hardwareId;
        private DateTime? _lastPhoneHome;
        private LicenseHistoryItem[] _licenseHistoryItems;
        private string _licenseKey;
        private string _permission;
        private string _tenantId;
        private string _userId;

        internal License() : base()
        {
            LicenseHistoryItems = new LicenseHistoryItem[0];
        }

        [JsonProperty("allowedIPList")]
        public string[] AllowedIPList
        {
            get { return _allowedIPList; }
            set { SetProperty(ref _allowedIPList, value); }
        }

        [JsonProperty("hardwareId")]
        public string HardwareId
        {
            get { return _hardwareId; }
            set { SetProperty(ref _hardwareId, value); }
        }

        [JsonProperty("lastPhoneHome")]
        public DateTime? LastPhoneHome
        {
            get { return _lastPhoneHome; }
            set { SetProperty(ref _lastPhoneHome, value); }
        }

        [JsonProperty("licenseHistoryItems")]
        public LicenseHistoryItem[] LicenseHistoryItems
        {
            get { return _licenseHistoryItems; }
            set { SetProperty(ref _licenseHistoryItems, value); }
        }

        [JsonProperty("licenseKey")]
        public string LicenseKey
        {
            get { return _licenseKey; }
            set { SetProperty(ref _licenseKey, value); }
        }

        [Required]
        [JsonProperty("permission")]
        public string Permission
        {
            get { return _permission; }
            set { SetProperty(ref _permission, value); }
        }

        [Required]
        [JsonProperty("tenantId")]
        [ReferencedDomainEntity(typeof(Tenant))]
        public new string TenantId
        {
            get { return _tenantId; }
            set { SetProperty(ref _tenantId, value); }
        }

        [JsonProperty("userId")]
        [ReferencedDomainEntity(typeof(Users.User))]
        public string UserId
        {
            get { return _userId; }
            set { SetProperty(ref _userId, value); }
        }

        /// <summary>
        /// Copies another licence into the given tenant. The id is not copied (the repository gives
        /// one when the licence is added), nor are the key and the last report time, which only
        /// registration sets.
        /// </summary>
        public static License CreateNew(string tenantId, ILicense license)
        {
            if (license == null)
            {
                throw new TESSALinkException(nameof(license));
            }

            var newLicense = new License()
            {
                AllowedIPList = license.AllowedIPList,
                HardwareId = license.HardwareId,
                LicenseHistoryItems = license.LicenseHistoryItems ?? new LicenseHistoryItem[0],
                Permission = license.Permission,
                UserId = license.UserId
            };

            return newLicense.SetTenantId(tenantId);
        }

        /// <summary>
        /// A licence of the permission for the user (null for an unassigned licence), registered on
        /// the given hardware.
        /// </summary>
        public static License CreateNew(string tenantId, IUser user, string permission, string licenseKey, string hardwareId, DateTime? lastPhoneHome, LicenseHistoryItem[] licenseHistoryItems)
        {
            var license = new License()
            {
                HardwareId = hardwareId,
                LastPhoneHome = lastPhoneHome,
                LicenseHistoryItems = licenseHistoryItems ?? new LicenseHistoryItem[0],
                LicenseKey = licenseKey,
                Permission = permission
            };

            return license.SetTenantId(tenantId).SetUserId(user);
        }

        /// <summary>
        /// Frees the licence from its user, so it can be assigned again.
        /// </summary>
        public License RevokeUser()
        {
            UserId = null;
            return this;
        }

        public License SetHardwareId(string hardwareId)
        {
            HardwareId = hardwareId;
            return this;
        }

        public License SetLastPhoneHome(DateTime? lastPhoneHome)
        {
            LastPhoneHome = lastPhoneHome;
            return this;
        }

        public License SetLicenseKey(string licenseKey)
        {
            LicenseKey = licenseKey;
            return this;
        }

        /// <summary>
        /// Moves the licence to another tenant, e.g. when a head office hands it to a branch.
        /// </summary>
        public License SetTenantId(string tenantId)
        {
            TenantId = tenantId;
            return this;
        }

        /// <summary>
        /// Assigns the licence to the user; null leaves it unassigned.
        /// </summary>
        public License SetUserId(IUser user)
        {
            UserId = user?.Id;
            return this;
        }

        /// <summary>
        /// Takes the permission, user, hardware, allowed IP addresses and history from the given
        /// licence. The key and the last report time change only through registration.
        /// </summary>
        public License Update(ILicense license)
        {
            if (license == null)
            {
                throw new TESSALinkException(nameof(license));
            }

            AllowedIPList = license.AllowedIPList;
            HardwareId = license.HardwareId;
            LicenseHistoryItems = license.LicenseHistoryItems ?? new LicenseHistoryItem[0];
            Permission = license.Permission;
            UserId = license.UserId;
            return this;
        }
    }
}
