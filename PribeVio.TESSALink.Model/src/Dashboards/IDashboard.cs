/*
 * Named dashboard of widgets for one tenant, with a permission string and flags for hiding filters
 * and for caching.
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.Dashboards
{
    public interface IDashboard : IAggregateRoot
    {
        bool HideFilters { get; }
        bool IsCached { get; }
        string Name { get; }
        string Permission { get; }
        string TenantId { get; }
        DashboardWidget[] Widgets { get; }
    }
}
