using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Workflows;

namespace PribeVio.TESSALink.WebApi.Messages.Workflows
{
    /// <summary>
    /// Response shape of a workflow.
    /// </summary>
    public interface IWorkflowOutputMessage : IWorkflowMessage, IOutputMessage
    {
        string TenantName { get; set; }
        Workflow ToWorkflow();
    }
}
