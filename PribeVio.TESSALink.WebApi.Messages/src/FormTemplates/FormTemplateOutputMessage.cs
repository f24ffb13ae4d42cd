/*
 * Template as returned to clients. It adds id, tenant and tag data and builds a FormTemplate model
 * from itself.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.FormTemplates;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace PribeVio.TESSALink.WebApi.Messages.FormTemplates
{
    public class FormTemplateOutputMessage : FormTemplateMessage<FormTemplateOutputMessage>, IFormTemplateOutputMessage
    {   
        [JsonProperty("formType")]
        public IdNameValueObject FormType { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("isGlobal")]
        public bool IsGlobal { get; set; }        
        [JsonProperty("tagNames")]
        public string TagNames
        {
            // Joins tag names with a comma and a space, so tags named A and B give "A, B". Null or
            // empty Tags gives an empty string.
            get
            {
                if (Tags != null && Tags.Length > 0)
                    return String.Join(", ", Tags.Select(n => n.Name));
                else
                    return System.String.Empty;
            }
        }
        [JsonProperty("tags")]
        public IdNameValueObject[] Tags { get; set; }
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }
        [JsonProperty("tenantName")]
        public string TenantName { get; set; }

        /// <summary>
        /// CreateNew receives this message. Id, Tags and FormType are then set from this class's
        /// own properties, which hide the base members of the same names.
        /// </summary>
        public FormTemplate ToFormTemplate()
        {
            var formTemplate = FormTemplate.CreateNew(TenantId, this);
            formTemplate.Id = Id;
            formTemplate.Tags = Tags;
            formTemplate.FormType = FormType;
            return formTemplate;
        }
    }
}
