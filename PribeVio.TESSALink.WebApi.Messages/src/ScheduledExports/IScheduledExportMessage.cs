using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.ScheduledExports
{
    /// <summary>
    /// Fields of the scheduled export message, shared by its input and output forms.
    /// </summary>
    public interface IScheduledExportMessage : IMessage
    {
    }
}
