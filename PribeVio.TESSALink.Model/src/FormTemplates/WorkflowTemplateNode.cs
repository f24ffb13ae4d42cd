/*
 * Places a form template in a workflow template as a node: the node id and template are required,
 * and three optional string ids point to the nodes that follow on completion, on a pass and on a
 * fail.
 */
using System.ComponentModel.DataAnnotations;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.FormTemplates
{
    public class WorkflowTemplateNode: ValueObject
    {
        #region Computed Properties

        [JsonProperty("formTemplate")]
        [Required]
        public BasicFormTemplate FormTemplate { get; set; }

        [JsonProperty("id")]
        [Required]
        public string Id { get; set; }
        
        [JsonProperty("worfklowCompletedNodeId")]
        public string WorfklowCompletedNodeId { get; set; }

        [JsonProperty("workflowFailNodeId")]
        public string WorkflowFailNodeId { get; set; }

        [JsonProperty("workflowPassNodeId")]
        public string WorkflowPassNodeId { get; set; }
        #endregion
    }
}
