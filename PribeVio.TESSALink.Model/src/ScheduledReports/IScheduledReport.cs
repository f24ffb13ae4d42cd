using PribeVio.Ignite;
using PribeVio.Ignite.Intervals;
using PribeVio.TESSALink.Model.Assets;
using System;

namespace PribeVio.TESSALink.Model.ScheduledReports
{
    /// <summary>
    /// A report sent by e-mail on a schedule: which report (ReportType) with which filters, when
    /// it runs (OccurenceType, OccurenceDay, OccurenceOptions) and to whom (Targets). CertBook
    /// reports are kept apart from the other scheduled reports.
    /// </summary>
    public interface IScheduledReport : IAggregateRoot
    {
        object Filters { get; }
        bool IsCertBook { get; }
        bool IsCertMap { get; }
        DateTime? LastRun { get; }
        string Name { get; }
        int? OccurenceDay { get; }
        string[] OccurenceOptions { get; }
        IntervalType? OccurenceType { get; }
        string ReportType { get; }
        AssetStatusType[] Status { get; }
        string[] Targets { get; }
        string UserId { get; }
    }
}
