/*
 * Settable inputs for a dashboard: an optional range of completed dates, locations with a switch
 * for sublocations, an order number with an exact-match switch, and an owner.
 */
using System;

namespace PribeVio.TESSALink.Model.Dashboards
{
    public interface IDashboardInputParameters
    {
        DateTime? EndCompletedDate { get; set; }

        bool IncludeSublocations { get; set; }

        bool IsOrderNumberExactMatch { get; set; }

        string[] LocationIds { get; set; }

        string OrderNumber { get; set; }

        string OwnerId { get; set; }

        DateTime? StartCompletedDate { get; set; }
    }
}
