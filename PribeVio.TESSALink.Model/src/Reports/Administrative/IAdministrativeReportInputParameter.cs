/*
 * Report input for an administrative run; its three dates are non-nullable DateTime values, so
 * they cannot be null and an unassigned one would be DateTime.MinValue.
 */
using PribeVio.Ignite.Jobs.Reporting;
using System;

namespace PribeVio.TESSALink.Model.Reports.Administrative
{
    public interface IAdministrativeReportInputParameter : IReportInputParameter
    {
        DateTime EndDate { get; }
        DateTime RefDate { get; }
        string ScheduleName { get; }
        object SourceFile { get; }
        DateTime StartDate { get; }
        string[] TenantIds { get; }

    }
}
