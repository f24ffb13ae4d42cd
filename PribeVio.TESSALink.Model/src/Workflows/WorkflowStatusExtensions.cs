using PribeVio.TESSALink.Model.Forms;
using System;

namespace PribeVio.TESSALink.Model.Workflows
{
    /// <summary>
    /// Converts between the status of a workflow and the status of its forms; both enums hold the
    /// same states.
    /// </summary>
    public static class WorkflowStatusExtensions
    {
        /// <summary>
        /// The form status of the same name, e.g. to start a workflow's form in the workflow's
        /// status.
        /// </summary>
        public static FormStatus ToFormStatus(this WorkflowStatus workflowStatus)
        {
            return (FormStatus)Enum.Parse(typeof(FormStatus), workflowStatus.ToString());
        }

        /// <summary>
        /// The workflow status of the same name, e.g. when a workflow takes the outcome of its
        /// last form.
        /// </summary>
        public static WorkflowStatus ToWorkflowStatus(this FormStatus formStatus)
        {
            return (WorkflowStatus)Enum.Parse(typeof(WorkflowStatus), formStatus.ToString());
        }

        /// <summary>
        /// The status text sent to mobile clients, as for forms ("Started" for In Progress,
        /// "Complete" for Completed).
        /// </summary>
        public static string GetMobileValue(this WorkflowStatus workflowStatus)
        {
            return workflowStatus.ToFormStatus().GetMobileValue();
        }
    }
}
