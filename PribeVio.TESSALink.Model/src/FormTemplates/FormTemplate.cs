/*
 * Builds and edits a form template aggregate through fluent Set methods, each of which assigns one
 * property through SetProperty and returns the same instance so calls can chain. CreateNew runs
 * that chain on a fresh instance, and Update runs the same chain on an existing one without
 * touching the tenant. The ids FormTypeId and TagIds are serialised. Their resolved id/name views,
 * FormType and Tags, are JSON-ignored and are filled separately by SetFormType and AddTag. Because
 * the constructor is internal, code outside the assembly gets new instances only from CreateNew.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Tags;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.FormTemplates
{
    /// <summary>
    /// A form template: sections of fields, pass/fail rules, tags, a diagram and a report title,
    /// owned by a tenant or global when the tenant is empty.
    /// </summary>
    [SynchronizationMetadata]
    public class FormTemplate : DomainEntity, IFormTemplate, IAggregateRoot
    {
        #region Private Member Variables

        private bool _allowPassFormIfAttributeIsOutOfRange;
        private bool _createAssetAttributesIfNotExist;
        private bool _failFormIfOneFieldFails;
        private Attachment _formDiagram;
        private FormTemplateSection[] _formTemplateSections;
        /// <summary>
        /// _formType and _formTypeId are written together only by SetFormType; SetFormTypeId or
        /// Update change the id alone and leave this pair as it was.
        /// </summary>
        private IdNameValueObject _formType;
        private string _formTypeId;
        private bool _isPassFail;
        private bool _isTestBenchForm;
        private string _name;
        private bool _passFormIfAllFieldsPass;
        private string _reportTitle;
        private string[] _tagIds;
        private IdNameValueObject[] _tags;
        private string _tenantId;

        #endregion

        #region Constructors

        /// <summary>
        /// Starts Tags as an empty array because AddTag and TagNames read it; assigning null later
        /// would make AddTag throw.
        /// </summary>
        internal FormTemplate()
        {
            Tags = new IdNameValueObject[0];
        }

        #endregion

        #region Properties

        [JsonProperty("allowPassFormIfAttributeIsOutOfRange")]
        public bool AllowPassFormIfAttributeIsOutOfRange
        {
            get { return _allowPassFormIfAttributeIsOutOfRange; }
            set { SetProperty(ref _allowPassFormIfAttributeIsOutOfRange, value); }
        }

        [JsonProperty("createAssetAttributesIfNotExist")]
        public bool CreateAssetAttributesIfNotExist
        {
            get { return _createAssetAttributesIfNotExist; }
            set { SetProperty(ref _createAssetAttributesIfNotExist, value); }
        }

        [JsonProperty("failFormIfOneFieldFails")]
        public bool FailFormIfOneFieldFails
        {
            get { return _failFormIfOneFieldFails; }
            set { SetProperty(ref _failFormIfOneFieldFails, value); }
        }

        [JsonProperty("formDiagram")]
        public Ignite.Attachment FormDiagram
        {
            get { return _formDiagram; }
            set { SetProperty(ref _formDiagram, value); }
        }

        [JsonProperty("formTemplateSections")]
        public FormTemplateSection[] FormTemplateSections
        {
            get { return _formTemplateSections; }
            set { SetProperty(ref _formTemplateSections, value); }
        }

        /// <summary>
        /// FormType is never read from or written to JSON, so a template that comes from JSON
        /// carries only FormTypeId until SetFormType or this setter assigns a value.
        /// </summary>
        [JsonIgnore]
        public IdNameValueObject FormType
        {
            get { return _formType; }
            set { SetProperty(ref _formType, value); }
        }

        [Required]
        [JsonProperty("formTypeId")]
        public string FormTypeId
        {
            get { return _formTypeId; }
            set { SetProperty(ref _formTypeId, value); }
        }

        /// <summary>
        /// Empty or null tenant id means a global template, shared by all tenants.
        /// </summary>
        [JsonIgnore]
        public bool IsGlobal
            => string.IsNullOrEmpty(TenantId);

        /// <summary>
        /// IsPassFail, PassFormIfAllFieldsPass and FailFormIfOneFieldFails are stored
        /// independently; no method here checks that the combination of flags is consistent.
        /// </summary>
        [JsonProperty("isPassFail")]
        public bool IsPassFail
        {
            get { return _isPassFail; }
            set { SetProperty(ref _isPassFail, value); }
        }

        [JsonProperty("isTestBenchForm")]
        public bool IsTestBenchForm
        {
            get { return _isTestBenchForm; }
            set { SetProperty(ref _isTestBenchForm, value); }
        }

        /// <summary>
        /// Required and the 150-character limit take effect only where DataAnnotations validation
        /// is run; SetName, CreateNew and Update assign any string, including null or an over-long
        /// one.
        /// </summary>
        [Required]
        [StringLength(150)]
        [JsonProperty("name")]
        public string Name
        {
            get { return _name; }
            // Internal setter: outside this assembly the name changes only through SetName,
            // CreateNew or Update.
            internal set { SetProperty(ref _name, value); }
        }

        [JsonProperty("passFormIfAllFieldsPass")]
        public bool PassFormIfAllFieldsPass
        {
            get { return _passFormIfAllFieldsPass; }
            set { SetProperty(ref _passFormIfAllFieldsPass, value); }
        }

        [Required]
        [StringLength(150)]
        [JsonProperty("reportTitle")]
        public string ReportTitle
        {
            get { return _reportTitle; }
            set { SetProperty(ref _reportTitle, value); }
        }

        /// <summary>
        /// TagIds is what gets serialised; Tags holds id/name pairs for display and is not kept in
        /// step with TagIds by this class.
        /// </summary>
        [Required]
        [JsonProperty("tagIds")]
        public string[] TagIds
        {
            get { return _tagIds; }
            set { SetProperty(ref _tagIds, value); }
        }

        /// <summary>
        /// Comma-separated tag names, e.g. "Pressure, Visual"; empty string when there are no tags.
        /// </summary>
        [JsonIgnore]
        public string TagNames
        {
            get
            {
                // The null check is needed because the public Tags setter can assign null, even
                // though the constructor starts Tags as an empty array.
                return Tags != null && Tags.Any()
                    ? string.Join(", ", Tags.Select(n => n.Name))
                    : string.Empty;
            }
        }

        [JsonIgnore]
        public IdNameValueObject[] Tags
        {
            get { return _tags; }
            set { SetProperty(ref _tags, value); }
        }

        /// <summary>
        /// Required rejects null and, by default, empty strings when validation runs, yet IsGlobal
        /// treats exactly those values as global, so global templates rely on validation not being
        /// applied here.
        /// </summary>
        [Required]
        [JsonProperty("tenantId")]
        [ReferencedDomainEntity(typeof(Tenants.Tenant))]
        public string TenantId
        {
            get { return _tenantId; }
            set { SetProperty(ref _tenantId, value); }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Tenant comes from the caller, not from the source template.
        /// </summary>
        public static FormTemplate CreateNew(string tenantId, IFormTemplate formTemplate)
            => CreateNew(
                tenantId,
                formTemplate.FormTemplateSections,
                formTemplate.FormTypeId,
                formTemplate.IsPassFail,
                formTemplate.IsTestBenchForm,
                formTemplate.PassFormIfAllFieldsPass,
                formTemplate.FailFormIfOneFieldFails,
                formTemplate.Name,
                formTemplate.TagIds,
                formTemplate.ReportTitle,
                formTemplate.FormDiagram,
                formTemplate.CreateAssetAttributesIfNotExist,
                formTemplate.AllowPassFormIfAttributeIsOutOfRange);

        /// <summary>
        /// Chains one Set call per argument onto a new instance. Tags stays the empty array from
        /// the constructor and FormType stays unset, so callers that need the resolved views follow
        /// up with AddTag and SetFormType.
        /// </summary>
        public static FormTemplate CreateNew(
            string tenantId,
            FormTemplateSection[] sections,
            string formTypeId,
            bool isPassFail,
            bool isTestBenchForm,
            bool passFormIfAllFieldsPass,
            bool failFormIfOneFieldFails,
            string name,
            string[] tagIds,
            string reportTitle,
            Attachment formDiagram,
            bool createAssetAttributesIfNotExist,
            bool allowPassFormIfAttributeIsOutOfRange)
            => new FormTemplate()
                .SetTenant(tenantId)
                .SetSections(sections)
                .SetFormTypeId(formTypeId)
                .SetIsPassFail(isPassFail)
                .SetIsTestBenchForm(isTestBenchForm)
                .SetPassFormIfAllFieldsPass(passFormIfAllFieldsPass)
                .SetFailFormIfOneFieldFails(failFormIfOneFieldFails)
                .SetName(name)
                .SetTagIds(tagIds)
                .SetReportTitle(reportTitle)
                .SetFormDiagram(formDiagram)
                .SetCreateAssetAttributesIfNotExist(createAssetAttributesIfNotExist)
                .SetAllowPassFormIfAttributeIsOutOfRange(allowPassFormIfAttributeIsOutOfRange);

        /// <summary>
        /// Adds a tag by id only once; a null tag is ignored. A tag that is not a DomainEntity
        /// makes the id lookup throw. TagIds is not updated.
        /// </summary>
        public FormTemplate AddTag(ITag tag)
        {
            if (tag != null)
            {
                var tagEntity = (tag as DomainEntity);
                // Works on a list built from Tags and writes a new array back, so Tags is replaced
                // rather than changed in place.
                var tags = Tags.ToList();

                // Duplicates are judged by id alone. If a tag has a known id but a new name, the
                // stored entry keeps its old name.
                if (!tags.Any(n => n.Id == tagEntity.Id))
                {
                    tags.Add(IdNameValueObject.CreateNew(tagEntity.Id, tag.Name));
                }

                // Also runs when the id was already present. For example, with tags A and B,
                // adding B again still reassigns Tags to a fresh two-element array holding A and
                // B.
                Tags = tags.ToArray();
            }

            return this;
        }

        public FormTemplate SetAllowPassFormIfAttributeIsOutOfRange(bool allowPassFormIfAttributeIsOutOfRange)
        {
            AllowPassFormIfAttributeIsOutOfRange = allowPassFormIfAttributeIsOutOfRange;
            return this;
        }

        public FormTemplate SetCreateAssetAttributesIfNotExist(bool createAssetAttributesIfNotExist)
        {
            CreateAssetAttributesIfNotExist = createAssetAttributesIfNotExist;
            return this;
        }

        public FormTemplate SetFailFormIfOneFieldFails(bool failFormIfOneFieldFails)
        {
            FailFormIfOneFieldFails = failFormIfOneFieldFails;
            return this;
        }

        public FormTemplate SetFormDiagram(Attachment formDiagram)
        {
            FormDiagram = formDiagram;
            return this;
        }

        /// <summary>
        /// A null form type leaves FormTypeId and FormType unchanged. Both are set from the same
        /// entity so they agree.
        /// </summary>
        public FormTemplate SetFormType(FormTypes.IFormType formType)
        {
            if (formType != null)
            {
                // The as cast gives null for a form type that is not a DomainEntity, and the Id
                // read on the next line then throws.
                var formTypeEntity = (formType as DomainEntity);
                SetFormTypeId(formTypeEntity.Id);
                FormType = IdNameValueObject.CreateNew(formTypeEntity.Id, formType.Name);
            }

            // Returns this even when the form type was null, so a chain continues past an
            // unresolved form type.
            return this;
        }

        /// <summary>
        /// Changes only the id; FormType keeps its previous id/name pair, so call SetFormType when
        /// the two must agree.
        /// </summary>
        public FormTemplate SetFormTypeId(string formTypeId)
        {
            FormTypeId = formTypeId;
            return this;
        }

        public FormTemplate SetIsPassFail(bool isPassFail)
        {
            IsPassFail = isPassFail;
            return this;
        }

        public FormTemplate SetIsTestBenchForm(bool isTestBenchForm)
        {
            IsTestBenchForm = isTestBenchForm;
            return this;
        }

        public FormTemplate SetName(string name)
        {
            Name = name;
            return this;
        }

        public FormTemplate SetPassFormIfAllFieldsPass(bool passFormIfAllFieldsPass)
        {
            PassFormIfAllFieldsPass = passFormIfAllFieldsPass;
            return this;
        }

        public FormTemplate SetReportTitle(string reportTitle)
        {
            ReportTitle = reportTitle;
            return this;
        }

        public FormTemplate SetSections(FormTemplateSection[] formTemplateSections)
        {
            FormTemplateSections = formTemplateSections;
            return this;
        }

        /// <summary>
        /// Replaces every setting but the tenant and the resolved Tags and FormType, which may then
        /// be stale against the new ids.
        /// </summary>
        public FormTemplate Update(IFormTemplate formTemplate)
            => formTemplate == null
                ? throw new TESSALinkException(nameof(formTemplate))
                : SetSections(formTemplate.FormTemplateSections)
                    .SetFormTypeId(formTemplate.FormTypeId)
                    .SetIsPassFail(formTemplate.IsPassFail)
                    .SetIsTestBenchForm(formTemplate.IsTestBenchForm)
                    .SetPassFormIfAllFieldsPass(formTemplate.PassFormIfAllFieldsPass)
                    .SetFailFormIfOneFieldFails(formTemplate.FailFormIfOneFieldFails)
                    .SetName(formTemplate.Name)
                    .SetReportTitle(formTemplate.ReportTitle)
                    .SetFormDiagram(formTemplate.FormDiagram)
                    .SetTagIds(formTemplate.TagIds)
                    .SetCreateAssetAttributesIfNotExist(formTemplate.CreateAssetAttributesIfNotExist)
                    .SetAllowPassFormIfAttributeIsOutOfRange(formTemplate.AllowPassFormIfAttributeIsOutOfRange);

        /// <summary>
        /// Private, so outside code changes tag ids only through CreateNew or Update. AddTag never
        /// writes here, which is why Tags and TagIds can drift apart.
        /// </summary>
        private FormTemplate SetTagIds(string[] tagIds)
        {
            TagIds = tagIds;
            return this;
        }

        /// <summary>
        /// Private and called only from CreateNew, so among this class's methods only creation sets
        /// the tenant; Update leaves it alone, though the public TenantId setter can still change
        /// it.
        /// </summary>
        private FormTemplate SetTenant(string tenantId)
        {
            TenantId = tenantId;
            return this;
        }
        #endregion
    }
}
