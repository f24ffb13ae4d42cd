using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.WorkflowTemplates;

namespace PribeVio.TESSALink.WebApi.Messages.WorkflowTemplates
{
    /// <summary>
    /// Response shape of a workflow template.
    /// </summary>
    public interface IWorkflowTemplateOutputMessage : IOutputMessage
    {
        string DiagramState { get; set; }
        string Name { get; set; }
        string[] TagIds { get; set; }
        IdNameValueObject[] Tags { get; set; }
        string TenantId { get; set; }
        string TenantName { get; set; }
        WorkflowTemplateNode[] WorkflowTemplateNodes { get; set; }
        WorkflowTemplate ToWorkflowTemplate();
    }
}
