/*
 * Holds the property names that tag instrumentation data with a tenant and a first-sync marker.
 */
namespace PribeVio.Ignite.Domain.Instrumentation
{
    public static class InstrumentationPropertyName
    {
        public static string FirstSync = "First Sync";
        public static string TenantId = "Tenant Id";
    }
}
