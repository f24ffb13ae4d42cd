/*
 * Holds a tenant's id, name and licensed flag as a small JSON-mapped value object; the constructor
 * sets all three, and each stays publicly assignable afterward.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Tenants
{
    public class TenantCompact : ValueObject
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("isLicensed")]
        public bool IsLicensed { get; set; }

        public TenantCompact(string id, string name, bool isLicensed)
        {
            Id = id;
            Name = name;
            IsLicensed = isLicensed;
        }
    }
}
