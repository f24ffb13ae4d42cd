using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.WorkflowTemplates
{
    /// <summary>
    /// Response shape of a workflow template.
    /// </summary>
    public interface IWorkflowTemplateOutputMessage : IOutputMessage
    {
    }
}
