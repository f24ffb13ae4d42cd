/*
 * Holds the header data of one filled-in form: its tenant, asset, workflow placement, pass/fail
 * rules, status and the names of the people involved. Every settable property keeps its value in a
 * private backing field and assigns it through the base SetProperty. JSON names come from
 * JsonProperty attributes. FormType, IsPartOfWorkflow and LocationAtTimeOfInspectionFullName are
 * ignored by JSON and are derived or rebuilt in memory. CreateNew copies a source IFormProjection
 * into a new instance for a given tenant. SetFormType and SetFormTypeId return the same instance,
 * so calls can be chained.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Workflows;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.Forms
{
    /// <summary>
    /// Represents a form that has been filled in.
    /// </summary>
    /// <seealso cref="PribeVio.Ignite.DomainEntity" />
    /// <seealso cref="PribeVio.Ignite.IAggregateRoot" />
    public class FormProjection : DomainEntity, IAggregateRoot, IFormProjection
    {
        /// <summary>
        /// Each backing field is read and written only by its matching property. A new instance
        /// therefore starts with false, null, or the zero value of FormStatus until something is
        /// assigned.
        /// </summary>
        private bool _allowPassFormIfAttributeIsOutOfRange;
        /// <summary>
        /// May be null; LocationAtTimeOfInspectionFullName checks for that before it reads the
        /// locations.
        /// </summary>
        private FormAsset _asset;
        private DateTime? _completedDate;
        private bool _createAssetAttributesIfNotExist;
        private string _custPO;
        private bool _failFormIfOneFieldFails;
        private string _formTemplateId;
        /// <summary>
        /// Because FormType is JSON-ignored, this field is null after deserialization even when
        /// _formTypeId has a value.
        /// </summary>
        private IdNameValueObject _formType;
        private string _formTypeId;
        private bool _isPassFail;
        private bool _isTestBenchForm;
        private string _modifiedBy;
        private string _name;
        private string _order;
        private bool _passFormIfAllFieldsPass;
        private string _performedBy;
        private string _reportTitle;
        private string _scheduleId;
        private FormStatus _status;
        private string _tenantId;
        private string _workflowId;
        private string _workflowNodeId;

        /// <summary>
        /// When set, the form may still pass even if an attribute is out of range.
        /// </summary>
        [JsonProperty("allowPassFormIfAttributeIsOutOfRange")]
        public bool AllowPassFormIfAttributeIsOutOfRange
        {
            get
            {
                return _allowPassFormIfAttributeIsOutOfRange;
            }
            set
            {
                // Like every setter in this class, the value goes through the base SetProperty
                // rather than straight into the field.
                SetProperty(ref _allowPassFormIfAttributeIsOutOfRange, value);
            }
        }

        [JsonProperty("asset")]
        public FormAsset Asset
        {
            get
            {
                return _asset;
            }
            set
            {
                SetProperty(ref _asset, value);
            }
        }

        /// <summary>
        /// Marked for synchronization metadata alongside the other sync attributes of the entity.
        /// </summary>
        [JsonProperty("completedDate")]
        [SynchronizationMetadata]
        public DateTime? CompletedDate
        {
            get
            {
                return _completedDate;
            }
            set
            {
                SetProperty(ref _completedDate, value);
            }
        }

        [JsonProperty("createAssetAttributesIfNotExist")]
        public bool CreateAssetAttributesIfNotExist
        {
            get
            {
                return _createAssetAttributesIfNotExist;
            }
            set
            {
                SetProperty(ref _createAssetAttributesIfNotExist, value);
            }
        }

        [JsonProperty("custPO")]
        public string CustPO
        {
            get
            {
                return _custPO;
            }
            set
            {
                SetProperty(ref _custPO, value);
            }
        }

        [JsonProperty("failFormIfOneFieldFails")]
        public bool FailFormIfOneFieldFails
        {
            get
            {
                return _failFormIfOneFieldFails;
            }
            set
            {
                SetProperty(ref _failFormIfOneFieldFails, value);
            }
        }

        [JsonProperty("formTemplateId")]
        public string FormTemplateId
        {
            get
            {
                return _formTemplateId;
            }
            set
            {
                SetProperty(ref _formTemplateId, value);
            }
        }

        /// <summary>
        /// Not serialized; only FormTypeId persists, and this id-and-name pair is rebuilt through
        /// SetFormType.
        /// </summary>
        [JsonIgnore]
        public IdNameValueObject FormType
        {
            get
            {
                return _formType;
            }
            set
            {
                SetProperty(ref _formType, value);
            }
        }

        [JsonProperty("formTypeId")]
        public string FormTypeId
        {
            get
            {
                return _formTypeId;
            }
            set
            {
                SetProperty(ref _formTypeId, value);
            }
        }

        /// <summary>
        /// A form counts as part of a workflow as soon as it has a non-empty WorkflowId.
        /// </summary>
        [JsonIgnore]
        public bool IsPartOfWorkflow
        {
            get
            {
                // Example: a WorkflowId of null or "" gives false, and "abc" gives true. A
                // whitespace-only id such as " " is not empty, so it also counts as part of a
                // workflow.
                return !string.IsNullOrEmpty(WorkflowId);
            }
        }

        [JsonProperty("isPassFail")]
        public bool IsPassFail
        {
            get
            {
                return _isPassFail;
            }
            set
            {
                SetProperty(ref _isPassFail, value);
            }
        }

        [JsonProperty("isTestBenchForm")]
        public bool IsTestBenchForm
        {
            get
            {
                return _isTestBenchForm;
            }
            set
            {
                SetProperty(ref _isTestBenchForm, value);
            }
        }

        /// <summary>
        /// Gives "parent / location" when both are known, just the location name when only that is
        /// known, and an empty string otherwise, never null.
        /// </summary>
        [JsonIgnore]
        public string LocationAtTimeOfInspectionFullName
        {
            get
            {
                string responseMessage = string.Empty;
                // No asset means no location, so the empty string set above is returned unchanged.
                if (Asset != null)
                {
                    if (Asset.ParentLocation != null && Asset.Location != null)
                    {
                        // Example: parent location "Plant A" and location "Pump Room" give "Plant
                        // A / Pump Room".
                        responseMessage = Asset.ParentLocation.Name + " / " + Asset.Location.Name;
                    }
                    else if (Asset.Location != null)
                    {
                        responseMessage = Asset.Location.Name;
                    }
                }

                return responseMessage;
            }
        }

        [JsonProperty("modifiedBy")]
        public string ModifiedBy
        {
            get
            {
                return _modifiedBy;
            }
            set
            {
                SetProperty(ref _modifiedBy, value);
            }
        }

        /// <summary>
        /// Name and TenantId are required by the data annotations validation.
        /// </summary>
        [Required]
        [JsonProperty("name")]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        /// <summary>
        /// Order is the only property in this class marked with CaseInsensitiveSearch.
        /// </summary>
        [JsonProperty("order")]
        [CaseInsensitiveSearch]
        public string Order
        {
            get
            {
                return _order;
            }
            set
            {
                SetProperty(ref _order, value);
            }
        }

        [JsonProperty("passFormIfAllFieldsPass")]
        public bool PassFormIfAllFieldsPass
        {
            get
            {
                return _passFormIfAllFieldsPass;
            }
            set
            {
                SetProperty(ref _passFormIfAllFieldsPass, value);
            }
        }

        [JsonProperty("performedBy")]
        public string PerformedBy
        {
            get
            {
                return _performedBy;
            }
            set
            {
                SetProperty(ref _performedBy, value);
            }
        }

        /// <summary>
        /// Validation limits the report title to 150 characters.
        /// </summary>
        [StringLength(150)]
        [JsonProperty("reportTitle")]
        public string ReportTitle
        {
            get
            {
                return _reportTitle;
            }
            set
            {
                SetProperty(ref _reportTitle, value);
            }
        }

        [JsonProperty("scheduleId")]
        public string ScheduleId
        {
            get
            {
                return _scheduleId;
            }
            set
            {
                SetProperty(ref _scheduleId, value);
            }
        }

        [JsonProperty("status")]
        public FormStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                SetProperty(ref _status, value);
            }
        }

        /// <summary>
        /// TenantId is tied to the Tenant entity through ReferencedDomainEntity. CreateNew fills it
        /// from its tenantId argument, not from the source, so a copy belongs to whichever tenant
        /// is passed in.
        /// </summary>
        [Required]
        [ReferencedDomainEntity(typeof(Tenant))]
        [JsonProperty("tenantId")]
        public string TenantId
        {
            get
            {
                return _tenantId;
            }
            set
            {
                SetProperty(ref _tenantId, value);
            }
        }

        /// <summary>
        /// This reference to a Workflow also drives IsPartOfWorkflow. WorkflowNodeId has no
        /// referenced-entity attribute of its own.
        /// </summary>
        [JsonProperty("workflowId")]
        [ReferencedDomainEntity(typeof(Workflow))]
        public string WorkflowId
        {
            get
            {
                return _workflowId;
            }
            set
            {
                SetProperty(ref _workflowId, value);
            }
        }

        [JsonProperty("workflowNodeId")]
        public string WorkflowNodeId
        {
            get
            {
                return _workflowNodeId;
            }
            set
            {
                SetProperty(ref _workflowNodeId, value);
            }
        }

        /// <summary>
        /// Builds a new projection for the given tenant from another projection. Id, the created
        /// and modified audit fields and FormType are not copied, so the copy starts with its own
        /// identity.
        /// </summary>
        public static FormProjection CreateNew(string tenantId, IFormProjection formProjection)
        {
            // The source must not be null, since it is dereferenced for every property. The
            // initializer assigns each property in the listed order through its setter. The copy
            // receives FormTypeId but leaves FormType null, so call SetFormType on the result when
            // the type's name is needed.
            return new FormProjection()
            {
                TenantId = tenantId,
                Asset = formProjection.Asset,
                Order = formProjection.Order,
                CustPO = formProjection.CustPO,
                Status = formProjection.Status,

                FormTemplateId = formProjection.FormTemplateId,
                FormTypeId = formProjection.FormTypeId,
                IsPassFail = formProjection.IsPassFail,
                ModifiedBy = formProjection.ModifiedBy,
                CreateAssetAttributesIfNotExist = formProjection.CreateAssetAttributesIfNotExist,
                PassFormIfAllFieldsPass = formProjection.PassFormIfAllFieldsPass,
                FailFormIfOneFieldFails = formProjection.FailFormIfOneFieldFails,
                Name = formProjection.Name,
                PerformedBy = formProjection.PerformedBy,
                CompletedDate = formProjection.CompletedDate,
                ScheduleId = formProjection.ScheduleId,
                WorkflowId = formProjection.WorkflowId,
                WorkflowNodeId = formProjection.WorkflowNodeId,
                ReportTitle = formProjection.ReportTitle,
                IsTestBenchForm = formProjection.IsTestBenchForm,
                AllowPassFormIfAttributeIsOutOfRange = formProjection.AllowPassFormIfAttributeIsOutOfRange
            };
        }

        /// <summary>
        /// Sets both the id and the id-and-name pair. The form type must also be a DomainEntity,
        /// since its Id is read through that cast.
        /// </summary>
        public FormProjection SetFormType(IFormType formType)
        {
            // A null form type leaves the current type unchanged.
            if (formType != null)
            {
                // If the form type is not a DomainEntity, the as cast gives null, and the next
                // line then throws a NullReferenceException.
                var formTypeEntity = formType as DomainEntity;
                // The id is set first, and FormType is then built from that same id. This keeps
                // FormTypeId and FormType.Id in agreement after the call.
                SetFormTypeId(formTypeEntity.Id);
                FormType = IdNameValueObject.CreateNew(formTypeEntity.Id, formType.Name);
            }
            // Returning this lets calls be chained, for example CreateNew(tenantId,
            // source).SetFormType(formType).
            return this;
        }

        /// <summary>
        /// Changes only the id; FormType is not cleared, so it can disagree with FormTypeId until
        /// SetFormType is called.
        /// </summary>
        public FormProjection SetFormTypeId(string formTypeId)
        {
            // No check is made here, so null or an empty string is stored as given.
            FormTypeId = formTypeId;
            return this;
        }

        /// <summary>
        /// Exposes the base audit fields through the interface so that CreateNew's source can be
        /// any IFormProjection.
        /// </summary>
        string IFormProjection.CreatedBy => base.CreatedBy;

        /// <summary>
        /// These are explicit interface implementations. The audit values can be reached through an
        /// IFormProjection reference, while FormProjection's own CreatedBy and dates come from the
        /// base class.
        /// </summary>
        DateTime? IFormProjection.CreatedDate => base.CreatedDate;

        DateTime? IFormProjection.ModifiedDate => base.ModifiedDate;
    }
}
