using PribeVio.Ignite;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Tags;

namespace PribeVio.TESSALink.Model.WorkflowTemplates
{
    /// <summary>
    /// A workflow template: a chain of form template nodes, each naming the node that follows a
    /// pass, a fail or a completion.
    /// </summary>
    public interface IWorkflowTemplate : IAggregateRoot
    {
        string DiagramState { get; }
        bool IsGlobal { get; }
        string Name { get; }
        string[] TagIds { get; }
        string TagNames { get; }
        IdNameValueObject[] Tags { get; }
        WorkflowTemplateNode[] WorkflowTemplateNodes { get; }

        WorkflowTemplate AddTag(ITag tag);
    }
}
