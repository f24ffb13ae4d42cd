/*
 * Describes one field of a form template as a serializable value: its id, linked attribute,
 * display text, default values, tags, an attached diagram and flags for required and pass/fail
 * entry, each under a camelCase JSON key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.FormTemplates
{
    public class FormTemplateField: ValueObject
    {
        #region Computed Properties

        [JsonProperty("attributeId")]
        public string AttributeId { get; set; }

        [JsonProperty("defaultValues")]
        public string[] DefaultValues { get; set; }

        [JsonProperty("displayText")]
        public string DisplayText { get; set; }

        [JsonProperty("fieldDiagram")]
        public Ignite.Attachment FieldDiagram { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("internalFileName")]
        public string InternalFileName { get; set; }
        
        [JsonProperty("isPassFail")]
        public bool IsPassFail { get; set; }

        [JsonProperty("isRequired")]
        public bool IsRequired { get; set; }

        /// <summary>
        /// Name and Type carry the only validation attributes here: Name must be present and at
        /// most 250 characters, and Type must be present.
        /// </summary>
        [JsonProperty("name")]
        [Required]
        [StringLength(250)]
        public string Name { get; set; }

        [JsonProperty("tags")]
        public string[] Tags { get; set; }

        [JsonProperty("type")]
        [Required]
        public FormFieldType Type { get; set; }
        
        #endregion
    }
}
