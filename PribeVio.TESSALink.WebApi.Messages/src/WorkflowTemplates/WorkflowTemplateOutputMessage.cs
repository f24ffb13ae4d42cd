using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.WorkflowTemplates
{
    /// <summary>
    /// Response shape of a workflow template: its nodes, diagram and tags, with the tag names the
    /// service resolved.
    /// </summary>
    public class WorkflowTemplateOutputMessage : Message<WorkflowTemplateOutputMessage>, IWorkflowTemplateOutputMessage
    {
        [JsonProperty("diagramState")]
        public string DiagramState { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("tagIds")]
        public string[] TagIds { get; set; }

        [JsonProperty("tags")]
        public IdNameValueObject[] Tags { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("tenantName")]
        public string TenantName { get; set; }

        [JsonProperty("workflowTemplateNodes")]
        public WorkflowTemplateNode[] WorkflowTemplateNodes { get; set; }

        /// <summary>
        /// Id, tags and tenant name are set after CreateNew. Tags are kept at the template's empty
        /// default when none were sent, since AddTag cannot extend a null array.
        /// </summary>
        public WorkflowTemplate ToWorkflowTemplate()
        {
            WorkflowTemplate workflowTemplate = WorkflowTemplate.CreateNew(TenantId, WorkflowTemplateNodes, Name, TagIds, DiagramState);
            workflowTemplate.Id = Id;

            if (Tags != null)
            {
                workflowTemplate.Tags = Tags;
            }

            workflowTemplate.SetTenantName(TenantName);
            return workflowTemplate;
        }
    }
}
