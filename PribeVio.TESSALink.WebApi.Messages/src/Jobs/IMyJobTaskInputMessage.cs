using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Jobs
{
    /// <summary>
    /// Request body of the job task.
    /// </summary>
    public interface IMyJobTaskInputMessage : IMyJobTaskMessage, IInputMessage
    {
    }
}
