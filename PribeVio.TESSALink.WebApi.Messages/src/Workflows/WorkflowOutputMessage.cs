using PribeVio.TESSALink.Model.Workflows;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Workflows
{
    /// <summary>
    /// Response shape of a workflow, with its id and tenant name.
    /// </summary>
    public class WorkflowOutputMessage : WorkflowMessage<WorkflowOutputMessage>, IWorkflowOutputMessage
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("tenantName")]
        public string TenantName { get; set; }

        /// <summary>
        /// Rebuilds the workflow from every field of the message; the id and tenant name are set
        /// afterwards, as CreateNew gives neither.
        /// </summary>
        public Workflow ToWorkflow()
        {
            Workflow workflow = Workflow.CreateNew(TenantId, Asset, CustPO, Forms, Name, Order, ScheduleId, StartDate, Status, WorkflowTemplate);
            workflow.Id = Id;
            workflow.SetTenantName(TenantName);
            return workflow;
        }
    }
}
