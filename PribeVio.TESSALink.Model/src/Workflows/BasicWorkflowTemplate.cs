/*
 * Carries a light, serializable copy of a workflow template's id, name, diagram state and nodes,
 * without tenant or tag data. The one-argument constructor fills these from an IWorkflowTemplate.
 * The parameterless constructor leaves them unset for callers or deserialization to fill.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.Workflows
{
    public class BasicWorkflowTemplate : ValueObject
    {
        private string _diagramState;
        private string _id;
        private string _name;
        private WorkflowTemplateNode[] _workflowTemplateNodes;

        /// <summary>
        /// The argument must also be a DomainEntity, because the Id comes from an explicit cast
        /// that throws InvalidCastException otherwise. The nodes array reference is handed to the
        /// setter rather than copied here.
        /// </summary>
        public BasicWorkflowTemplate(IWorkflowTemplate workflowTemplate)
        {
            this.Id = ((DomainEntity)workflowTemplate).Id;
            this.Name = workflowTemplate.Name;
            this.DiagramState = workflowTemplate.DiagramState;
            this.WorkflowTemplateNodes = workflowTemplate.WorkflowTemplateNodes;
        }

        public BasicWorkflowTemplate()
        {
        }

        #region Properties

        [JsonProperty("diagramState")]
        public string DiagramState
        {
            get
            {
                return this._diagramState;
            }
            set
            {
                this.SetProperty(ref this._diagramState, value);
            }
        }

        [JsonProperty("id")]
        public string Id
        {
            get
            {
                return this._id;
            }
            set
            {
                this.SetProperty(ref this._id, value);
            }
        }

        /// <summary>
        /// Required is enforced only when DataAnnotations validation runs.
        /// </summary>
        [Required]
        [JsonProperty("name")]
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this.SetProperty(ref this._name, value);
            }
        }

        [JsonProperty("workflowTemplateNodes")]
        public WorkflowTemplateNode[] WorkflowTemplateNodes
        {
            get
            {
                return this._workflowTemplateNodes;
            }
            set
            {
                this.SetProperty(ref this._workflowTemplateNodes, value);
            }
        }

        #endregion
    }
}
