/*
 * Form type as returned to clients, with id and tenant fields, and convertible to a FormType
 * model.
 */
using PribeVio.TESSALink.Model.FormTypes;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.FormTypes
{
    public class FormTypeOutputMessage : FormTypeMessage<FormTypeOutputMessage>, IFormTypeOutputMessage
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("isGlobal")]
        public bool IsGlobal { get; set; }
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }
        [JsonProperty("tenantName")]
        public string TenantName { get; set; }

        /// <summary>
        /// Id is assigned after CreateNew, from this message's own value.
        /// </summary>
        public FormType ToFormType()
        {
            var formType = FormType.CreateNew(TenantId, this);
            formType.Id = Id;
            return formType;
        }
    }
}
