using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace PribeVio.TESSALink.Model.Workflows
{
    /// <summary>
    /// A run of a workflow template on one asset. The template's nodes are followed one form at a
    /// time: after a form, the node named for its outcome (pass, fail or completed) gives the next
    /// form template; when there is none, the workflow has reached its last form.
    /// </summary>
    public class Workflow : DomainEntity, IWorkflow, IAggregateRoot
    {
        private FormAsset _asset;
        private string _custPO;
        private WorkflowForm[] _forms;
        private string _name;
        private string _order;
        private string _scheduleId;
        private DateTime _startDate;
        private WorkflowStatus _status;
        private string _tenantId;
        private BasicWorkflowTemplate _workflowTemplate;

        internal Workflow() : base()
        {
            Forms = new WorkflowForm[0];
        }

        [JsonProperty("asset")]
        public FormAsset Asset
        {
            get { return _asset; }
            set { SetProperty(ref _asset, value); }
        }

        [JsonProperty("custPO")]
        public string CustPO
        {
            get { return _custPO; }
            set { SetProperty(ref _custPO, value); }
        }

        [JsonProperty("forms")]
        public WorkflowForm[] Forms
        {
            get { return _forms; }
            set { SetProperty(ref _forms, value); }
        }

        [JsonProperty("name")]
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        /// <summary>
        /// The form template to fill next: the first node's template when no form exists yet, the
        /// current node's template while its form is in progress, and otherwise the template of the
        /// node named for the last form's outcome. Null when the workflow has ended.
        /// </summary>
        [JsonIgnore]
        public BasicFormTemplate NextFormTemplate
        {
            get
            {
                var nodes = WorkflowTemplate?.WorkflowTemplateNodes ?? new WorkflowTemplateNode[0];

                if (!nodes.Any())
                {
                    return null;
                }

                var lastForm = Forms?.LastOrDefault();

                if (lastForm == null)
                {
                    return nodes[0].FormTemplate;
                }

                var node = nodes.FirstOrDefault(n => n.Id == lastForm.WorkflowNodeId);

                if (node == null)
                {
                    return null;
                }

                if (lastForm.Status == FormStatus.InProgress)
                {
                    return node.FormTemplate;
                }

                var nextNodeId = GetNextNodeId(node, lastForm.Status);

                return nodes.FirstOrDefault(n => !string.IsNullOrEmpty(nextNodeId) && n.Id == nextNodeId)?.FormTemplate;
            }
        }

        /// <summary>
        /// When the workflow ended: the completion date of its last form. Null while it is in
        /// progress or when it has no forms.
        /// </summary>
        [JsonIgnore]
        public DateTime? CompletedDate
        {
            get { return Status == WorkflowStatus.InProgress ? null : Forms?.LastOrDefault()?.PerformedDate; }
        }

        [JsonProperty("order")]
        public string Order
        {
            get { return _order; }
            set { SetProperty(ref _order, value); }
        }

        [JsonProperty("scheduleId")]
        public string ScheduleId
        {
            get { return _scheduleId; }
            set { SetProperty(ref _scheduleId, value); }
        }

        [JsonProperty("startDate")]
        public DateTime StartDate
        {
            get { return _startDate; }
            set { SetProperty(ref _startDate, value); }
        }

        [JsonProperty("status")]
        public WorkflowStatus Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        [Required]
        [JsonProperty("tenantId")]
        [ReferencedDomainEntity(typeof(Tenant))]
        public new string TenantId
        {
            get { return _tenantId; }
            set { SetProperty(ref _tenantId, value); }
        }

        [Required]
        [JsonProperty("workflowTemplate")]
        public BasicWorkflowTemplate WorkflowTemplate
        {
            get { return _workflowTemplate; }
            set { SetProperty(ref _workflowTemplate, value); }
        }

        /// <summary>
        /// Starts an In Progress workflow of the template on the asset, named after the template
        /// and without forms yet.
        /// </summary>
        public static Workflow CreateNew(string tenantId, IWorkflowTemplate workflowTemplate, IAssetProjection asset)
        {
            if (workflowTemplate == null)
            {
                throw new TESSALinkException(nameof(workflowTemplate));
            }

            if (asset == null)
            {
                throw new TESSALinkException(nameof(asset));
            }

            return new Workflow()
            {
                TenantId = tenantId,
                Asset = new FormAsset(asset),
                Name = workflowTemplate.Name,
                StartDate = DateTime.UtcNow,
                Status = WorkflowStatus.InProgress,
                WorkflowTemplate = new BasicWorkflowTemplate(workflowTemplate)
            };
        }

        /// <summary>
        /// Builds a workflow from all its stored fields, e.g. one read back from the server.
        /// </summary>
        public static Workflow CreateNew(string tenantId, FormAsset asset, string custPO, WorkflowForm[] forms, string name, string order, string scheduleId, DateTime startDate, WorkflowStatus status, BasicWorkflowTemplate workflowTemplate)
        {
            return new Workflow()
            {
                TenantId = tenantId,
                Asset = asset,
                CustPO = custPO,
                Forms = forms ?? new WorkflowForm[0],
                Name = name,
                Order = order,
                ScheduleId = scheduleId,
                StartDate = startDate,
                Status = status,
                WorkflowTemplate = workflowTemplate
            };
        }

        /// <summary>
        /// Copies another workflow into the given tenant. The id is not copied: the repository
        /// gives one when the workflow is added.
        /// </summary>
        public static Workflow CreateNew(string tenantId, IWorkflow workflow)
        {
            if (workflow == null)
            {
                throw new TESSALinkException(nameof(workflow));
            }

            return CreateNew(tenantId, workflow.Asset, workflow.CustPO, workflow.Forms, workflow.Name, workflow.Order, workflow.ScheduleId, workflow.StartDate, workflow.Status, workflow.WorkflowTemplate);
        }

        /// <summary>
        /// Appends a summary of the form as the workflow's newest form.
        /// </summary>
        public Workflow AddForm(IForm form)
        {
            var forms = (Forms ?? new WorkflowForm[0]).ToList();
            forms.Add(WorkflowForm.CreateNew(form));
            return SetForms(forms.ToArray());
        }

        /// <summary>
        /// True when the current form (the newest one, or the first node when there is none),
        /// ending with the given outcome, leads to no further node of the template.
        /// </summary>
        public bool IsInTheLastForm(FormStatus formStatus)
        {
            var nodes = WorkflowTemplate?.WorkflowTemplateNodes ?? new WorkflowTemplateNode[0];
            var lastForm = Forms?.LastOrDefault();
            var node = lastForm == null ? nodes.FirstOrDefault() : nodes.FirstOrDefault(n => n.Id == lastForm.WorkflowNodeId);

            if (node == null)
            {
                return true;
            }

            var nextNodeId = GetNextNodeId(node, formStatus);

            return string.IsNullOrEmpty(nextNodeId) || !nodes.Any(n => n.Id == nextNodeId);
        }

        public Workflow SetForms(WorkflowForm[] forms)
        {
            Forms = forms ?? new WorkflowForm[0];
            return this;
        }

        public Workflow SetScheduleId(string scheduleId)
        {
            ScheduleId = scheduleId;
            return this;
        }

        public Workflow SetStatus(WorkflowStatus status)
        {
            Status = status;
            return this;
        }

        /// <summary>
        /// Takes the status of a form, e.g. the outcome of the workflow's last form.
        /// </summary>
        public Workflow SetStatus(FormStatus formStatus)
        {
            return SetStatus(formStatus.ToWorkflowStatus());
        }

        /// <summary>
        /// Takes name, order, customer PO, schedule, status and forms from the given workflow.
        /// Asset, template, start date and tenant stay as they were.
        /// </summary>
        public Workflow Update(IWorkflow workflow)
        {
            if (workflow == null)
            {
                throw new TESSALinkException(nameof(workflow));
            }

            Name = workflow.Name;
            Order = workflow.Order;
            CustPO = workflow.CustPO;

            return SetScheduleId(workflow.ScheduleId)
                .SetStatus(workflow.Status)
                .SetForms(workflow.Forms);
        }

        /// <summary>
        /// The node that follows a form of the given outcome: pass and fail have their own nodes,
        /// any other outcome follows the completed node.
        /// </summary>
        private static string GetNextNodeId(WorkflowTemplateNode node, FormStatus formStatus)
        {
            switch (formStatus)
            {
                case FormStatus.Pass:
                    return node.WorkflowPassNodeId;
                case FormStatus.Fail:
                    return node.WorkflowFailNodeId;
                default:
                    return node.WorfklowCompletedNodeId;
            }
        }
    }
}
