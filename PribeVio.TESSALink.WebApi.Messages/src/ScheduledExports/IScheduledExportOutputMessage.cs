using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.ScheduledExports
{
    /// <summary>
    /// Response shape of the scheduled export.
    /// </summary>
    public interface IScheduledExportOutputMessage : IScheduledExportMessage, IOutputMessage
    {
    }
}
