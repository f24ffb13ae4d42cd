/*
 * Models a workflow template as a tenant-scoped aggregate root: a name, tag ids, a serialized
 * diagram state and an array of template nodes. New instances are built through CreateNew, which
 * chains the fluent setters. Update copies the editable fields from another IWorkflowTemplate and
 * leaves the tenant as it is. Tag display data lives in Tags, which is kept out of JSON; AddTag
 * merges a tag into it by id, and TagNames and IsGlobal are computed from Tags and TenantId.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace PribeVio.TESSALink.Model.WorkflowTemplates
{
    [SynchronizationMetadata]
    public class WorkflowTemplate : DomainEntity, IWorkflowTemplate, IAggregateRoot
    {
        private string _diagramState;
        private string _name;
        private string[] _tagIds;
        private IdNameValueObject[] _tags;
        private string _tenantId;
        private WorkflowTemplateNode[] _workflowTemplateNodes;

        /// <summary>
        /// Tags starts as an empty array, so AddTag and TagNames have an array to read on a fresh
        /// instance. The other fields stay unset until the setters run.
        /// </summary>
        internal WorkflowTemplate()
        {
            this.Tags = new IdNameValueObject[] { };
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

        /// <summary>
        /// This value is computed on every read and never serialized. It is true when TenantId is
        /// null or empty.
        /// </summary>
        [JsonIgnore]
        public bool IsGlobal
        {
            get
            {
                return string.IsNullOrEmpty(this.TenantId);
            }
        }

        /// <summary>
        /// Validation allows at most 100 characters and requires a value. These limits are checked
        /// only when DataAnnotations validation runs; the setter itself accepts any string.
        /// </summary>
        [Required]
        [StringLength(100)]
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

        [Required]
        [JsonProperty("tagIds")]
        public string[] TagIds
        {
            get
            {
                return this._tagIds;
            }
            set
            {
                this.SetProperty(ref this._tagIds, value);
            }
        }

        /// <summary>
        /// Example: Tags named "Safety" and "Electrical" give "Safety, Electrical". Null or empty
        /// Tags give an empty string.
        /// </summary>
        [JsonIgnore]
        public string TagNames 
        {
            get
            {
                if (this.Tags != null && this.Tags.Length > 0)
                {
                    return string.Join(", ", this.Tags.Select(n => n.Name));
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Only TagIds is written to JSON. After loading, Tags must be filled through AddTag or
        /// this setter.
        /// </summary>
        [JsonIgnore]
        public IdNameValueObject[] Tags
        {
            get
            {
                return this._tags;
            }
            set
            {
                this.SetProperty(ref this._tags, value);
            }
        }

        /// <summary>
        /// ReferencedDomainEntity ties this id to a Tenant. Inside this class it is set only by
        /// SetTenant, which CreateNew calls.
        /// </summary>
        [Required]
        [JsonProperty("tenantId")]
        [ReferencedDomainEntity(typeof(Tenant))]
        public string TenantId
        {
            get
            {
                return this._tenantId;
            }
            set
            {
                this.SetProperty(ref this._tenantId, value);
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

        #region Methods

        /// <summary>
        /// Nodes, name, tag ids and diagram state come from the source template, but the tenant
        /// comes from the tenantId argument. This lets a template's contents be reused under
        /// another tenant.
        /// </summary>
        public static WorkflowTemplate CreateNew(string tenantId, IWorkflowTemplate workflowTemplate) =>
            WorkflowTemplate.CreateNew(tenantId, workflowTemplate.WorkflowTemplateNodes, workflowTemplate.Name, workflowTemplate.TagIds, workflowTemplate.DiagramState);

        /// <summary>
        /// The order is tenant, nodes, name, tag ids, then diagram state. Each setter returns the
        /// same instance, so the chain yields the new object. Tags keeps the empty array from the
        /// constructor.
        /// </summary>
        public static WorkflowTemplate CreateNew(string tenantId, WorkflowTemplateNode[] WorkflowTemplateNodes, string name, string[] tagIds, string diagramState) =>
            new WorkflowTemplate()
            .SetTenant(tenantId)
            .SetWorkflowTemplateNodes(WorkflowTemplateNodes)
            .SetName(name)
            .SetTagIds(tagIds)
            .SetDiagramState(diagramState);

        /// <summary>
        /// A null tag leaves the template unchanged. Otherwise the tag is cast to DomainEntity to
        /// read its Id. An IdNameValueObject is appended only when no existing entry has that Id,
        /// so adding the same tag twice leaves a single entry.
        /// </summary>
        public WorkflowTemplate AddTag(ITag tag)
        {
            if (tag != null)
            {
                DomainEntity domainEntity = tag as DomainEntity;
                var tags = this.Tags.ToList();

                if (!tags.Any(n => n.Id == domainEntity.Id))
                {
                    tags.Add(IdNameValueObject.CreateNew(domainEntity.Id, tag.Name));
                }

                // Tags is replaced with a new array even when no entry was added.
                this.Tags = tags.ToArray();
            }

            return this;
        }

        public WorkflowTemplate SetDiagramState(string diagramState)
        {
            this.DiagramState = diagramState;

            return this;
        }

        public WorkflowTemplate SetName(string name)
        {
            this.Name = name;

            return this;
        }

        public WorkflowTemplate SetWorkflowTemplateNodes(WorkflowTemplateNode[] workflowTemplateNodes)
        {
            this.WorkflowTemplateNodes = workflowTemplateNodes;

            return this;
        }

        /// <summary>
        /// A null argument throws TESSALinkException. Otherwise the argument's nodes, name, tag ids
        /// and diagram state are passed to the setters, nulls included, while TenantId and Tags are
        /// kept.
        /// </summary>
        public WorkflowTemplate Update(IWorkflowTemplate workflowTemplate)
        {
            if (workflowTemplate == null)
            {
                throw new TESSALinkException(nameof(workflowTemplate));
            }

            return this
                .SetWorkflowTemplateNodes(workflowTemplate.WorkflowTemplateNodes)
                .SetName(workflowTemplate.Name)
                .SetTagIds(workflowTemplate.TagIds)
                .SetDiagramState(workflowTemplate.DiagramState);
        }

        /// <summary>
        /// This setter and SetTenant are private, so within this class tag ids and tenant are set
        /// only by CreateNew and Update.
        /// </summary>
        private WorkflowTemplate SetTagIds(string[] tagIds)
        {
            this.TagIds = tagIds;
            return this;
        }

        private WorkflowTemplate SetTenant(string tenantId)
        {
            this.TenantId = tenantId;
            return this;
        }

        #endregion
    }
}
