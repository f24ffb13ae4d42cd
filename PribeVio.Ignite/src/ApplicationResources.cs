/*
 * Exposes a shared localizer for lookups by key; IgniteLocalizer must be assigned before
 * GetResource is called, or the call throws NullReferenceException.
 */
namespace PribeVio.Ignite
{
    using PribeVio.Ignite.Resources;
    using Microsoft.Extensions.Localization;
    using Microsoft.Extensions.Logging;

    public static class ApplicationResources
    {
        public static IIgniteLocalizer IgniteLocalizer { get; set; }
        public static string GetResource(string resourceKey) => IgniteLocalizer.GetString(resourceKey);
    }
}
