namespace PribeVio.TESSALink.WebApi.Messages.TenantPreferences
{
    /// <summary>
    /// Represents the tenant preferences.]
    /// </summary>
    public class TenantPreferencesInputMessage : TenantPreferencesMessage<TenantPreferencesInputMessage>, ITenantPreferencesInputMessage
    {
    }
}
