using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.ScheduledReports
{
    /// <summary>
    /// Fields of the scheduled report message, shared by its input and output forms.
    /// </summary>
    public interface IScheduledReportMessage : IMessage
    {
    }
}
