using PribeVio.Ignite;
using PribeVio.Ignite.Intervals;
using System;

namespace PribeVio.TESSALink.Model.ScheduledExports
{
    /// <summary>
    /// An export (ExportType, e.g. assets) sent by e-mail on a schedule with the filters chosen,
    /// when it runs (OccurenceType, OccurenceDay, OccurenceOptions) and to whom (Targets).
    /// </summary>
    public interface IScheduledExport : IAggregateRoot
    {
        string ExportType { get; }
        object Filters { get; }
        DateTime? LastRun { get; }
        string Name { get; }
        int? OccurenceDay { get; }
        string[] OccurenceOptions { get; }
        IntervalType? OccurenceType { get; }
        string[] Targets { get; }
    }
}
