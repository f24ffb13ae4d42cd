/*
 * Holds tenant-wide settings as a JSON-mapped value object; the single flag has an internal
 * setter, so only code in this assembly can assign it directly.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Tenants
{
    public class TenantSettings : ValueObject
    {
        #region Instance Constructors

        public TenantSettings()
        {            
        }

        #endregion

        #region Properties
        [JsonProperty("useOnlyNewMobileUI")]
        public bool UseOnlyNewMobileUI { get; internal set; }

        #endregion

    }
}
