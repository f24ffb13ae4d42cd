using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Workflows
{
    /// <summary>
    /// Request body of a workflow.
    /// </summary>
    public interface IWorkflowInputMessage : IWorkflowMessage, IInputMessage
    {
    }
}
