namespace PribeVio.TESSALink.WebApi.Messages.Workflows
{
    /// <summary>
    /// Request body of a workflow; it adds nothing to the shared fields.
    /// </summary>
    public class WorkflowInputMessage : WorkflowMessage<WorkflowInputMessage>, IWorkflowInputMessage
    {
    }
}
