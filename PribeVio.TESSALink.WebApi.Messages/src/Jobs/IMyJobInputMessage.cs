using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Jobs
{
    /// <summary>
    /// Request body of the job.
    /// </summary>
    public interface IMyJobInputMessage : IMyJobMessage, IInputMessage
    {
    }
}
