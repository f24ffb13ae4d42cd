using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.ScheduledExports
{
    /// <summary>
    /// Request body of the scheduled export.
    /// </summary>
    public interface IScheduledExportInputMessage : IScheduledExportMessage, IInputMessage
    {
    }
}
