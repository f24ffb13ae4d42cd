using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Forms;
using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.Workflows
{
    /// <summary>
    /// A summary of one form of a workflow: which form, at which node of the workflow template,
    /// who filled it in, when, and with what outcome.
    /// </summary>
    public class WorkflowForm : ValueObject
    {
        private string _id;
        private string _name;
        private string _performedBy;
        private DateTime? _performedDate;
        private FormStatus _status;
        private string _workflowNodeId;

        [JsonProperty("id")]
        [ReferencedDomainEntity(typeof(Form))]
        public string Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        [JsonProperty("name")]
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        [JsonProperty("performedBy")]
        public string PerformedBy
        {
            get { return _performedBy; }
            set { SetProperty(ref _performedBy, value); }
        }

        /// <summary>
        /// The form's completion date; null while the form is in progress.
        /// </summary>
        [JsonProperty("performedDate")]
        public DateTime? PerformedDate
        {
            get { return _performedDate; }
            set { SetProperty(ref _performedDate, value); }
        }

        [JsonProperty("status")]
        public FormStatus Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        [JsonProperty("workflowNodeId")]
        public string WorkflowNodeId
        {
            get { return _workflowNodeId; }
            set { SetProperty(ref _workflowNodeId, value); }
        }

        /// <summary>
        /// Summarises a form of the workflow.
        /// </summary>
        public static WorkflowForm CreateNew(IForm form)
        {
            if (form == null)
            {
                throw new TESSALinkException(nameof(form));
            }

            return new WorkflowForm()
            {
                Id = form.Id,
                Name = form.Name,
                PerformedBy = form.PerformedBy,
                PerformedDate = form.CompletedDate,
                Status = form.Status,
                WorkflowNodeId = form.WorkflowNodeId
            };
        }
    }
}
