using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Workflows;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.Workflows
{
    /// <summary>
    /// Workflow fields shared by input and output: the asset copy, the forms filled so far and the
    /// template the run follows. Tenant and template are required, as on the domain workflow.
    /// </summary>
    public abstract class WorkflowMessage<T> : Message<T>, IWorkflowMessage
    {
        [JsonProperty("asset")]
        public FormAsset Asset { get; set; }

        [JsonProperty("custPO")]
        public string CustPO { get; set; }

        [JsonProperty("forms")]
        public WorkflowForm[] Forms { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("order")]
        public string Order { get; set; }

        [JsonProperty("scheduleId")]
        public string ScheduleId { get; set; }

        [JsonProperty("startDate")]
        public DateTime StartDate { get; set; }

        [JsonProperty("status")]
        public WorkflowStatus Status { get; set; }

        [Required]
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [Required]
        [JsonProperty("workflowTemplate")]
        public BasicWorkflowTemplate WorkflowTemplate { get; set; }
    }
}
