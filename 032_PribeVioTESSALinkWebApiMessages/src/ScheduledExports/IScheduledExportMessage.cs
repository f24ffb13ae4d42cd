using PribeVio.Ignite.Intervals;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.ScheduledExports;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.ScheduledExports
{
    /// <summary>
    /// Fields of the scheduled export message, shared by its input and output forms.
    /// </summary>
    public interface IScheduledExportMessage : IMessage
    {
        string ExportType { get; set; }
        object Filters { get; set; }
        DateTime? LastRun { get; set; }
        string Name { get; set; }
        int? OccurenceDay { get; set; }
        string[] OccurenceOptions { get; set; }
        IntervalType OccurenceType { get; set; }
        string[] Targets { get; set; }
    }
}
