using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.ScheduledReports
{
    /// <summary>
    /// Request body of the scheduled report.
    /// </summary>
    public interface IScheduledReportInputMessage : IScheduledReportMessage, IInputMessage
    {
    }
}
