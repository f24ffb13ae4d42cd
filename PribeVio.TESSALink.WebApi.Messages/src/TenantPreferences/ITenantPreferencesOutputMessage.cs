using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Custom;
using PribeVio.TESSALink.Model.TenantPreferences;
using System.Linq;

namespace PribeVio.TESSALink.WebApi.Messages.TenantPreferences
{
    /// <summary>
    /// Response shape of the tenant preferences. It reads as ITenantPreferences, so the domain
    /// factory can copy from it.
    /// </summary>
    public interface ITenantPreferencesOutputMessage : ITenantPreferencesMessage, IOutputMessage, ITenantPreferences
    {
        /// <summary>
        /// Same rule as the domain preferences: a feature is on when the message lists it, and a
        /// null list means none is.
        /// </summary>
        bool ITenantPreferences.HasCustomFeature(CustomFeatureType customFeature)
        {
            var customFeatures = ((ITenantPreferencesMessage)this).CustomFeatures;
            return customFeatures != null && customFeatures.Any(n => n == customFeature);
        }
    }
}
