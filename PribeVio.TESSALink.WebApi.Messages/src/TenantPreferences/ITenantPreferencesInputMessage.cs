using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.TenantPreferences
{
    /// <summary>
    /// Request body of the tenant preferences.
    /// </summary>
    public interface ITenantPreferencesInputMessage : ITenantPreferencesMessage, IInputMessage
    {
    }
}
