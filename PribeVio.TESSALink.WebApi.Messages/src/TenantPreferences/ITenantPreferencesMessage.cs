using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Custom;

namespace PribeVio.TESSALink.WebApi.Messages.TenantPreferences
{
    /// <summary>
    /// Fields of the tenant preferences message, shared by its input and output forms.
    /// </summary>
    public interface ITenantPreferencesMessage : IMessage
    {
        CustomFeatureType[] CustomFeatures { get; set; }
    }
}
