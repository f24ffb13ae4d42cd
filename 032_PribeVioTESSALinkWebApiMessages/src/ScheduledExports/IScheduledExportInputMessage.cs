using PribeVio.Ignite.Intervals;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.ScheduledExports;

namespace PribeVio.TESSALink.WebApi.Messages.ScheduledExports
{
    /// <summary>
    /// Request body of the scheduled export.
    /// </summary>
    public interface IScheduledExportInputMessage : IScheduledExportMessage, IInputMessage
    {
    }
}
