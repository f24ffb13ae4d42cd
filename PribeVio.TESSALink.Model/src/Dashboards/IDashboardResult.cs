/*
 * Widget results of one dashboard for one tenant, with a non-nullable time of the last update.
 */
using PribeVio.Ignite;

using System;

namespace PribeVio.TESSALink.Model.Dashboards
{
    public interface IDashboardResult : IAggregateRoot
    {
        string DashboardId { get; }

        DateTime LastUpdatedDate { get; }

        string TenantId { get; }

        DashboardWidgetResult[] WidgetsResult { get; }
    }
}
