/*
 * Groups form template fields under a named section; Name must be present and at most 250
 * characters, and the fields are serialized under formTemplateFields.
 */
using System.ComponentModel.DataAnnotations;
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.FormTemplates
{
    public class FormTemplateSection: ValueObject
    {
        #region Computed Properties

        [JsonProperty("formTemplateFields")]
        public FormTemplateField[] FormTemplateFields { get; set; }

        [JsonProperty("name")]
        [Required]
        [StringLength(250)]
        public string Name { get; set; }
        #endregion
    }
}
