/*
 * Abstract base holding the form template fields shared by input and output messages. Name, report
 * title, form type id and tag ids are required and are checked by DataAnnotations validation. The
 * resolved form type, tags and tag names are excluded from JSON, so code must fill them. The
 * output subclass hides those three with versions that JSON can see.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.FormTemplates;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.FormTemplates
{
    public abstract class FormTemplateMessage<T> : Message<T>, IFormTemplateMessage
    {
        /// <summary>
        /// Flags missing from the JSON keep the bool default, false.
        /// </summary>
        [JsonProperty("allowPassFormIfAttributeIsOutOfRange")]
        public bool AllowPassFormIfAttributeIsOutOfRange { get; set; }        
        [JsonProperty("createAssetAttributesIfNotExist")]
        public bool CreateAssetAttributesIfNotExist { get; set; }        
        [JsonProperty("failFormIfOneFieldFails")]
        public bool FailFormIfOneFieldFails { get; set; }        
        [JsonProperty("formDiagram")]
        public Attachment FormDiagram { get; set; }        
        [JsonProperty("formTemplateSections")]
        public FormTemplateSection[] FormTemplateSections { get; set; }
        [JsonIgnore]
        public IdNameValueObject FormType { get; set; }
        [Required]
        [JsonProperty("formTypeId")]
        public string FormTypeId { get; set; }        
        [JsonProperty("isPassFail")]
        public bool IsPassFail { get; set; }        
        [JsonProperty("isTestBenchForm")]
        public bool IsTestBenchForm { get; set; }
        [Required]
        [StringLength(150)]
        [JsonProperty("name")]
        public string Name { get; set; }        
        [JsonProperty("passFormIfAllFieldsPass")]        
        public bool PassFormIfAllFieldsPass { get; set; }
        [Required]
        [StringLength(150)]
        [JsonProperty("reportTitle")]
        public string ReportTitle { get; set; }
        /// <summary>
        /// Required only rejects null on an array, so an empty array such as [] passes validation.
        /// </summary>
        [Required]
        [JsonProperty("tagIds")]
        public string[] TagIds { get; set; }
        [JsonIgnore]
        public string TagNames { get; set; }
        [JsonIgnore]
        public IdNameValueObject[] Tags { get; set; }
    }    
}
