/*
 * Holds a form template's settings as a serializable value: pass/fail rules, whether missing asset
 * attributes get created, a diagram attachment, its sections, a form type, an id, a name and a
 * report title. Each property reads its own backing field and writes through the base class's
 * SetProperty. The JsonProperty attributes fix the camel-case keys used when the object is written
 * to or read from JSON.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.FormTemplates;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.WorkflowTemplates
{
    public class BasicFormTemplate : ValueObject
    {
        /// <summary>
        /// Code outside this class should change these backing fields only through the property
        /// setters below, so that every change passes through SetProperty.
        /// </summary>
        private bool _allowPassFormIfAttributeIsOutOfRange;
        private bool _createAssetAttributesIfNotExist;
        private bool _failFormIfOneFieldFails;
        private Attachment _formDiagram;
        private FormTemplateSection[] _formTemplateSections;
        private string _formTypeId;
        private string _id;
        private bool _isPassFail;
        private bool _isTestBenchForm;
        private string _name;
        private bool _passFormIfAllFieldsPass;
        private bool _passFormIfAttributeOutOfRange;
        private string _reportTitle;

        /// <summary>
        /// Internal, so code outside this assembly cannot create an instance with new.
        /// </summary>
        internal BasicFormTemplate() : base() { }

        #region Properties

        /// <summary>
        /// This flag, PassFormIfAllFieldsPass and FailFormIfOneFieldFails are stored independently.
        /// Nothing in this class checks them against each other, so any combination can be kept.
        /// </summary>
        [JsonProperty("allowPassFormIfAttributeIsOutOfRange")]
        public bool AllowPassFormIfAttributeIsOutOfRange
        {
            get
            {
                return this._allowPassFormIfAttributeIsOutOfRange;
            }
            set
            {
                this.SetProperty(ref this._allowPassFormIfAttributeIsOutOfRange, value);
            }
        }

        [JsonProperty("createAssetAttributesIfNotExist")]
        public bool CreateAssetAttributesIfNotExist
        {
            get
            {
                return this._createAssetAttributesIfNotExist;
            }
            set
            {
                this.SetProperty(ref this._createAssetAttributesIfNotExist, value);
            }
        }

        [JsonProperty("failFormIfOneFieldFails")]
        public bool FailFormIfOneFieldFails
        {
            get
            {
                return this._failFormIfOneFieldFails;
            }
            set
            {
                this.SetProperty(ref this._failFormIfOneFieldFails, value);
            }
        }

        /// <summary>
        /// Only a reference to an Attachment is kept. Nothing in this class loads or checks the
        /// attachment itself.
        /// </summary>
        [JsonProperty("formDiagram")]
        public Attachment FormDiagram
        {
            get
            {
                return this._formDiagram;
            }
            set
            {
                this.SetProperty(ref this._formDiagram, value);
            }
        }

        /// <summary>
        /// The getter returns the stored array itself. Changing its elements therefore changes this
        /// template without going through SetProperty.
        /// </summary>
        [JsonProperty("formTemplateSections")]
        public FormTemplateSection[] FormTemplateSections
        {
            get
            {
                return this._formTemplateSections;
            }
            set
            {
                this.SetProperty(ref this._formTemplateSections, value);
            }
        }

        [JsonProperty("formTypeId")]
        public string FormTypeId
        {
            get
            {
                return this._formTypeId;
            }
            set
            {
                this.SetProperty(ref this._formTypeId, value);
            }
        }

        /// <summary>
        /// A plain serialized string. Unlike WorkflowTemplate, this class is not a DomainEntity, so
        /// the id carries no entity behaviour here.
        /// </summary>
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
        /// IsPassFail and IsTestBenchForm are separate flags, each serialized under its own key.
        /// </summary>
        [JsonProperty("isPassFail")]
        public bool IsPassFail
        {
            get
            {
                return this._isPassFail;
            }
            set
            {
                this.SetProperty(ref this._isPassFail, value);
            }
        }

        [JsonProperty("isTestBenchForm")]
        public bool IsTestBenchForm
        {
            get
            {
                return this._isTestBenchForm;
            }
            set
            {
                this.SetProperty(ref this._isTestBenchForm, value);
            }
        }

        /// <summary>
        /// Required is checked only when DataAnnotations validation is run, not by the setter. The
        /// setter is internal, so code outside this assembly cannot assign Name directly.
        /// </summary>
        [Required]
        [JsonProperty("name")]
        public string Name
        {
            get
            {
                return this._name;
            }
            internal set
            {
                this.SetProperty(ref this._name, value);
            }
        }

        [JsonProperty("passFormIfAllFieldsPass")]
        public bool PassFormIfAllFieldsPass
        {
            get
            {
                return this._passFormIfAllFieldsPass;
            }
            set
            {
                this.SetProperty(ref this._passFormIfAllFieldsPass, value);
            }
        }

        /// <summary>
        /// No attribute requires a report title, unlike Name.
        /// </summary>
        [JsonProperty("reportTitle")]
        public string ReportTitle
        {
            get
            {
                return this._reportTitle;
            }
            set
            {
                this.SetProperty(ref this._reportTitle, value);
            }
        }

        #endregion
    }
}
