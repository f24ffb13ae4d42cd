using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.Tenants;

namespace PribeVio.TESSALink.WebApi.Messages.TenantPreferences
{
    /// <summary>
    /// Response shape of the tenant preferences. It reads as ITenantPreferences, so the domain
    /// factory can copy from it.
    /// </summary>
    public interface ITenantPreferencesOutputMessage : ITenantPreferencesMessage, IOutputMessage, ITenantPreferences
    {
        global::PribeVio.TESSALink.Model.TenantPreferences.TenantPreferences ToTenantPreferences();
    }
}
