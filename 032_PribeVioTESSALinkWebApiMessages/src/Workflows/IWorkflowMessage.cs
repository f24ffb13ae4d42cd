using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Workflows;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.Workflows
{
    /// <summary>
    /// Fields of the workflow message, shared by its input and output forms.
    /// </summary>
    public interface IWorkflowMessage : IMessage
    {
        FormAsset Asset { get; set; }
        string CustPO { get; set; }
        WorkflowForm[] Forms { get; set; }
        string Name { get; set; }
        string Order { get; set; }
        string ScheduleId { get; set; }
        DateTime StartDate { get; set; }
        WorkflowStatus Status { get; set; }
        string TenantId { get; set; }
        BasicWorkflowTemplate WorkflowTemplate { get; set; }
    }
}
