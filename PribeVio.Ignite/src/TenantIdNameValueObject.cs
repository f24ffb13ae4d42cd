/*
 * Adds a tenant identifier, serialized by Json.NET as "tenantId", to the id-and-name value object,
 * and offers a factory that sets all three values.
 */
using Newtonsoft.Json;

namespace PribeVio.Ignite
{
    /// <inheritdoc/>
    public class TenantIdNameValueObject : IdNameValueObject
    {
        private string _tenantId;

        /// <summary>Gets or sets the tenant identifier.</summary>
        [JsonProperty("tenantId")]
        public string TenantId
        {
            get { return _tenantId; }
            set { SetProperty(ref _tenantId, value); }
        }

        /// <inheritdoc/>
        public static TenantIdNameValueObject CreateNew(string id, string name, string tenantId)
        {
            return new TenantIdNameValueObject() { Id = id, Name = name, TenantId = tenantId };
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Only Name is returned, so Id and TenantId are not part of the text.
            return Name;
        }
    }
}
