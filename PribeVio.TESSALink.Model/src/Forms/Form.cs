using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PribeVio.TESSALink.Model.Forms
{
    /// <summary>
    /// A filled-in form: the projection fields plus the sections with their fields, the form's
    /// attachments and its diagram. Built from a form template for one asset, it starts In
    /// Progress and ends with a status set when it is completed, passed or failed.
    /// </summary>
    public class Form : FormProjection, IForm, IAggregateRoot
    {
        private Attachment[] _attachments;
        private Attachment _diagram;
        private FormSection[] _formSections;

        /// <summary>
        /// Protected so that imports can derive from it; other callers use CreateNew.
        /// </summary>
        protected Form() : base()
        {
            Attachments = new Attachment[0];
            FormSections = new FormSection[0];
        }

        [JsonProperty("attachments")]
        public Attachment[] Attachments
        {
            get { return _attachments; }
            set { SetProperty(ref _attachments, value); }
        }

        [JsonProperty("diagram")]
        public Attachment Diagram
        {
            get { return _diagram; }
            set { SetProperty(ref _diagram, value); }
        }

        [JsonProperty("formSections")]
        public FormSection[] FormSections
        {
            get { return _formSections; }
            set { SetProperty(ref _formSections, value); }
        }

        /// <summary>
        /// True when a field writes its value to an asset attribute.
        /// </summary>
        [JsonIgnore]
        public bool HasAttributeFields
        {
            get { return AllFields().Any(n => !string.IsNullOrEmpty(n.AttributeId)); }
        }

        /// <summary>
        /// True when every pass/fail field holds a value other than its fail value (the second of
        /// two or more default values, as FormSection counts a failed field). An empty pass/fail
        /// field counts as not passed.
        /// </summary>
        [JsonIgnore]
        public bool IsAllPassFailFieldsPassed
        {
            get
            {
                return AllFields()
                    .Where(n => n.IsPassFail)
                    .All(n => !string.IsNullOrEmpty(n.Value?.ToString()) && !IsFailValue(n));
            }
        }

        /// <summary>
        /// True when every required field has a value; a signature field needs a stored
        /// signature.
        /// </summary>
        [JsonIgnore]
        public bool IsAllRequiredFieldsFilled
        {
            get
            {
                return AllFields()
                    .Where(n => n.IsRequired)
                    .All(n => n.Type == FormFieldType.Signature
                        ? !string.IsNullOrEmpty(n.Signature?.InternalName)
                        : !string.IsNullOrEmpty(n.Value?.ToString()));
            }
        }

        /// <summary>
        /// Copies another form into the given tenant. The id is not copied: the repository gives
        /// one when the form is added.
        /// </summary>
        public static Form CreateNew(string tenantId, IForm form)
        {
            if (form == null)
            {
                throw new TESSALinkException(nameof(form));
            }

            var newForm = new Form()
            {
                TenantId = tenantId,
                Asset = form.Asset,
                AllowPassFormIfAttributeIsOutOfRange = form.AllowPassFormIfAttributeIsOutOfRange,
                CompletedDate = form.CompletedDate,
                CreateAssetAttributesIfNotExist = form.CreateAssetAttributesIfNotExist,
                CustPO = form.CustPO,
                FailFormIfOneFieldFails = form.FailFormIfOneFieldFails,
                FormTemplateId = form.FormTemplateId,
                FormTypeId = form.FormTypeId,
                IsPassFail = form.IsPassFail,
                IsTestBenchForm = form.IsTestBenchForm,
                ModifiedBy = form.ModifiedBy,
                Name = form.Name,
                Order = form.Order,
                PassFormIfAllFieldsPass = form.PassFormIfAllFieldsPass,
                PerformedBy = form.PerformedBy,
                ReportTitle = form.ReportTitle,
                ScheduleId = form.ScheduleId,
                Status = form.Status,
                WorkflowId = form.WorkflowId,
                WorkflowNodeId = form.WorkflowNodeId
            };

            return newForm
                .SetAttachments(form.Attachments)
                .SetFormDiagram(form.Diagram)
                .SetSectionList(form.FormSections);
        }

        /// <summary>
        /// Starts an In Progress form from a template for an asset: the template's rules, sections
        /// (with empty fields) and diagram, and a copy of the asset's details.
        /// </summary>
        public static Form CreateNew(string tenantId, BasicFormTemplate formTemplate, IAssetProjection asset)
        {
            if (formTemplate == null)
            {
                throw new TESSALinkException(nameof(formTemplate));
            }

            var form = new Form() { TenantId = tenantId, Status = FormStatus.InProgress };

            if (asset != null)
            {
                form.SetAsset(new FormAsset(asset));
            }

            return form
                .SetFormTemplateId(formTemplate.Id)
                .SetName(formTemplate.Name)
                .SetReportTitle(formTemplate.ReportTitle)
                .SetIsPassFail(formTemplate.IsPassFail)
                .SetPassFormIfAllFieldsPass(formTemplate.PassFormIfAllFieldsPass)
                .SetFailFormIfOneFieldFails(formTemplate.FailFormIfOneFieldFails)
                .SetCreateAssetAttributesIfNotExist(formTemplate.CreateAssetAttributesIfNotExist)
                .SetAllowPassFormIfAttributeIsOutOfRange(formTemplate.AllowPassFormIfAttributeIsOutOfRange)
                .SetIsTestBenchForm(formTemplate.IsTestBenchForm)
                .SetFormDiagram(formTemplate.FormDiagram)
                .SetSectionList(formTemplate.FormTemplateSections)
                .SetFormTypeId(formTemplate.FormTypeId);
        }

        /// <summary>
        /// Builds a form whose sections are already filled in, e.g. a form recorded by the system
        /// for an action on an asset.
        /// </summary>
        public static Form CreateNew(string tenantId, FormAsset assetInfo, FormSection[] formSections, FormStatus formStatus, string formTemplateId, string formTypeId, string createdBy, string title)
        {
            var form = new Form() { TenantId = tenantId, Status = formStatus };
            form.SetCreatedBy(createdBy);

            form = form
                .SetAsset(assetInfo)
                .SetFormTemplateId(formTemplateId)
                .SetName(title)
                .SetSectionList(formSections)
                .SetFormTypeId(formTypeId);

            if (formStatus != FormStatus.InProgress)
            {
                form.SetPerformedBy(createdBy).SetCompletedDate(DateTime.UtcNow);
            }

            return form;
        }

        /// <summary>
        /// Fills every empty pass/fail field with its pass value (first default value) for Pass,
        /// or its fail value (second default value) for Fail; any other status changes nothing.
        /// Fields already answered are left as they are.
        /// </summary>
        public Form FillIncompeteFields(FormStatus formStatus)
        {
            if (formStatus != FormStatus.Pass && formStatus != FormStatus.Fail)
            {
                return this;
            }

            var valueIndex = formStatus == FormStatus.Fail ? 1 : 0;

            foreach (var section in FormSections ?? new FormSection[0])
            {
                foreach (var field in section.FormFields.Where(n => n.IsPassFail && string.IsNullOrEmpty(n.Value?.ToString())))
                {
                    if (field.DefaultValues != null && field.DefaultValues.Length > valueIndex)
                    {
                        field.Value = field.DefaultValues[valueIndex];
                    }
                }

                section.UpdateFieldsBasedProperties();
            }

            return this;
        }

        /// <summary>
        /// The first field with the given name in any section, or null.
        /// </summary>
        public FormField GetFieldByName(string fieldName)
        {
            return AllFields().FirstOrDefault(n => n.Name == fieldName);
        }

        /// <summary>
        /// The field with the given name in the first section of the given name, or null.
        /// </summary>
        public FormField GetFieldBySectionNameAndFieldName(string sectionName, string fieldName)
        {
            return GetSectionBySectionName(sectionName)?.FormFields.FirstOrDefault(n => n.Name == fieldName);
        }

        /// <summary>
        /// The first section with the given name, or null.
        /// </summary>
        public FormSection GetSectionBySectionName(string sectionName)
        {
            return (FormSections ?? new FormSection[0]).FirstOrDefault(n => n.Name == sectionName);
        }

        public Form SetAllowPassFormIfAttributeIsOutOfRange(bool allowPassFormIfAttributeIsOutOfRange)
        {
            AllowPassFormIfAttributeIsOutOfRange = allowPassFormIfAttributeIsOutOfRange;
            return this;
        }

        public Form SetAsset(FormAsset asset)
        {
            Asset = asset;
            return this;
        }

        /// <summary>
        /// Null is stored as an empty array.
        /// </summary>
        public Form SetAttachments(Attachment[] attachments)
        {
            Attachments = attachments ?? new Attachment[0];
            return this;
        }

        public Form SetCompletedDate(DateTime? completedDate)
        {
            CompletedDate = completedDate;
            return this;
        }

        public Form SetCreateAssetAttributesIfNotExist(bool createAssetAttributesIfNotExist)
        {
            CreateAssetAttributesIfNotExist = createAssetAttributesIfNotExist;
            return this;
        }

        public Form SetCustPO(string custPO)
        {
            CustPO = custPO;
            return this;
        }

        public Form SetFailFormIfOneFieldFails(bool failFormIfOneFieldFails)
        {
            FailFormIfOneFieldFails = failFormIfOneFieldFails;
            return this;
        }

        public Form SetFormDiagram(Attachment diagram)
        {
            Diagram = diagram;
            return this;
        }

        public Form SetFormTemplateId(string formTemplateId)
        {
            FormTemplateId = formTemplateId;
            return this;
        }

        public new Form SetFormTypeId(string formTypeId)
        {
            base.SetFormTypeId(formTypeId);
            return this;
        }

        public Form SetIsPassFail(bool isPassFail)
        {
            IsPassFail = isPassFail;
            return this;
        }

        public Form SetIsTestBenchForm(bool isTestBenchForm)
        {
            IsTestBenchForm = isTestBenchForm;
            return this;
        }

        public Form SetName(string name)
        {
            Name = name;
            return this;
        }

        public Form SetOrder(string order)
        {
            Order = order;
            return this;
        }

        public Form SetPassFormIfAllFieldsPass(bool passFormIfAllFieldsPass)
        {
            PassFormIfAllFieldsPass = passFormIfAllFieldsPass;
            return this;
        }

        public Form SetPerformedBy(string performedBy)
        {
            PerformedBy = performedBy;
            return this;
        }

        public Form SetReportTitle(string reportTitle)
        {
            ReportTitle = reportTitle;
            return this;
        }

        public Form SetScheduleId(string scheduleId)
        {
            ScheduleId = scheduleId;
            return this;
        }

        /// <summary>
        /// Takes the sections as given; null is stored as an empty array.
        /// </summary>
        public Form SetSectionList(FormSection[] formSections)
        {
            FormSections = formSections ?? new FormSection[0];
            return this;
        }

        /// <summary>
        /// Builds one empty section per template section, in template order.
        /// </summary>
        public Form SetSectionList(FormTemplateSection[] formTemplateSections)
        {
            return SetSectionList((formTemplateSections ?? new FormTemplateSection[0]).Select(n => new FormSection(n)).ToArray());
        }

        public Form SetStatus(FormStatus status)
        {
            Status = status;
            return this;
        }

        public Form SetWorkflowId(string workflowId)
        {
            WorkflowId = workflowId;
            return this;
        }

        public Form SetWorkflowNodeId(string workflowNodeId)
        {
            WorkflowNodeId = workflowNodeId;
            return this;
        }

        private static bool IsFailValue(FormField field)
        {
            return field.DefaultValues != null && field.DefaultValues.Length > 1 && field.Value?.ToString() == field.DefaultValues[1];
        }

        private IEnumerable<FormField> AllFields()
        {
            return (FormSections ?? new FormSection[0]).SelectMany(n => n.FormFields);
        }

    }
}
