/*
 * JSON shape of one identity entry for a user: its permissions, tenant, a gov-user flag and an
 * optional last-login time, all named in camelCase.
 */
using System;
using Newtonsoft.Json;

namespace PribeVio.Ignite.Security
{
    public class ApplicationUserIdentity
    {
        [JsonProperty("permissions")]
        public string[] Permissions { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("isGovUser")]
        public bool IsGovUser { get; set; }

        [JsonProperty("lastLogin")]
        public DateTime? LastLogin { get; set; }
    }
}
