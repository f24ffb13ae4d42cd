using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.TenantPreferences;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.TenantPreferences
{
    /// <summary>
    /// Represents the tenant preferences.
    /// </summary>
    public class TenantPreferencesOutputMessage : TenantPreferencesMessage<TenantPreferencesOutputMessage>, ITenantPreferencesOutputMessage
    {
        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Returns a <see cref="global::PribeVio.TESSALink.Model.TenantPreferences.TenantPreferences"/> instance from the object being called.
        /// </summary>
        public global::PribeVio.TESSALink.Model.TenantPreferences.TenantPreferences ToTenantPreferences()
        {
            // The tenant ID is passed separately from the message even though the message also
            // carries it, so CreateNew receives TenantId explicitly alongside the other preference
            // values.
            global::PribeVio.TESSALink.Model.TenantPreferences.TenantPreferences preferences =
                global::PribeVio.TESSALink.Model.TenantPreferences.TenantPreferences.CreateNew(TenantId, this);
            // Id is set after construction, so the result always carries this message's Id, even
            // if CreateNew assigned another or the Id is null.
            preferences.Id = Id;
            return preferences;
        }
    }
}
