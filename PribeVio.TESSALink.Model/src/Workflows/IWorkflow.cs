using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Forms;
using System;

namespace PribeVio.TESSALink.Model.Workflows
{
    /// <summary>
    /// A run of a workflow template on one asset: the forms filled so far, in order, and the
    /// status of the run.
    /// </summary>
    public interface IWorkflow : IAggregateRoot
    {
        /// <summary>
        /// A copy of the asset's details taken when the workflow started.
        /// </summary>
        FormAsset Asset { get; }

        string CustPO { get; }

        /// <summary>
        /// The forms of the workflow, oldest first.
        /// </summary>
        WorkflowForm[] Forms { get; }

        string Name { get; }

        string Order { get; }

        string ScheduleId { get; }

        DateTime StartDate { get; }

        WorkflowStatus Status { get; }

        BasicWorkflowTemplate WorkflowTemplate { get; }
    }
}
