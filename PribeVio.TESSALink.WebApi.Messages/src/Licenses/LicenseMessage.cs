/*
 * Holds license fields shared by the input and output forms: allowed IPs, hardware id, last
 * phone-home time, history items, key, permission, tenant and user. TenantId is the only member
 * marked Required. The rest are optional, and arrays may be null.
 */
using System;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Licenses;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.Licenses
{
    public abstract class LicenseMessage<T> : Message<T>, ILicenseMessage
    {
        [JsonProperty("allowedIPList")]
        public string[] AllowedIPList { get; set; }

        [JsonProperty("hardwareId")]
        public string HardwareId { get; set; }

        /// <summary>
        /// Nullable, so an absent value stays null rather than defaulting to DateTime.MinValue.
        /// </summary>
        [JsonProperty("lastPhoneHome")]
        public DateTime? LastPhoneHome { get; set; }

        [JsonProperty("licenseHistoryItems")]
        public LicenseHistoryItem[] LicenseHistoryItems { get; set; }

        [JsonProperty("licenseKey")]
        public string LicenseKey { get; set; }

        [JsonProperty("permission")]
        public string Permission { get; set; }

        [Required]
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }
    }
}
