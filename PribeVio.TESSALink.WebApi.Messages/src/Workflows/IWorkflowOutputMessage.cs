using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Workflows
{
    /// <summary>
    /// Response shape of a workflow.
    /// </summary>
    public interface IWorkflowOutputMessage : IWorkflowMessage, IOutputMessage
    {
    }
}
