using PribeVio.Ignite.Intervals;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Assets;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.ScheduledReports
{
    /// <summary>
    /// Fields of the scheduled report message, shared by its input and output forms.
    /// </summary>
    public interface IScheduledReportMessage : IMessage
    {
        object Filters { get; set; }
        bool IsCertBook { get; set; }
        bool IsCertMap { get; set; }
        DateTime? LastRun { get; set; }
        string Name { get; set; }
        int? OccurenceDay { get; set; }
        string[] OccurenceOptions { get; set; }
        IntervalType? OccurenceType { get; set; }
        string ReportType { get; set; }
        AssetStatusType[] Status { get; set; }
        string[] Targets { get; set; }
    }
}
