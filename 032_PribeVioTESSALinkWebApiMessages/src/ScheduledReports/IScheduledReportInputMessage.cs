using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.ScheduledReports;

namespace PribeVio.TESSALink.WebApi.Messages.ScheduledReports
{
    /// <summary>
    /// Request body of the scheduled report.
    /// </summary>
    public interface IScheduledReportInputMessage : IScheduledReportMessage, IInputMessage
    {
    }
}
