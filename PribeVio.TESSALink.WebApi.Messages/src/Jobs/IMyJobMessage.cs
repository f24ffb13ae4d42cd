using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Jobs
{
    /// <summary>
    /// Fields of the job message, shared by its input and output forms.
    /// </summary>
    public interface IMyJobMessage : IMessage
    {
    }
}
