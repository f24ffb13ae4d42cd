using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Workflows
{
    /// <summary>
    /// Fields of the workflow message, shared by its input and output forms.
    /// </summary>
    public interface IWorkflowMessage : IMessage
    {
    }
}
