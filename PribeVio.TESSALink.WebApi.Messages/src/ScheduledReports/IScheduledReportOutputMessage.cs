using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.ScheduledReports
{
    /// <summary>
    /// Response shape of the scheduled report.
    /// </summary>
    public interface IScheduledReportOutputMessage : IScheduledReportMessage, IOutputMessage
    {
    }
}
