/*
 * Form as returned to clients. It adds id, tenant and type data, exposes the base's computed
 * members to JSON and converts itself to a Form model.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Forms;
using Newtonsoft.Json;
using System.Linq;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.Forms
{
    public class FormOutputMessage : FormMessage<FormOutputMessage>, IFormOutputMessage
    {
        [JsonProperty("formType")]
        public IdNameValueObject FormType { get; set; }
        /// <summary>
        /// True only if some section has a field with a non-empty AttributeId. Null sections or
        /// null field lists count as having none, so a form with no sections gives false.
        /// </summary>
        [JsonProperty("hasAttributeFields")]
        public bool HasAttributeFields { get => FormSections != null && FormSections.Any(n => (n.FormFields != null && n.FormFields.Any(f => !string.IsNullOrEmpty(f.AttributeId)))); }
        [JsonProperty("id")]
        public string Id { get; set; }
        /// <summary>
        /// Re-declared with new so the value, computed the same way as in the base, is written to
        /// JSON.
        /// </summary>
        [JsonProperty("isPartOfWorkflow")]
        public new bool IsPartOfWorkflow { get => !string.IsNullOrEmpty(WorkflowId); }
        [JsonProperty("locationAtTimeOfInspectionFullName")]
        public new string LocationAtTimeOfInspectionFullName
        {
            get
            {
                var buildingFloor = System.String.Empty;
                if (Asset != null)
                {
                    if ((Asset.ParentLocation != null) && (Asset.Location != null))
                        buildingFloor = $"{Asset.ParentLocation.Name} / {Asset.Location.Name}";
                    else if (Asset.Location != null)
                        buildingFloor = Asset.Location.Name;
                }
                return buildingFloor;
            }
        }
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }
        [JsonProperty("tenantName")]
        public string TenantName { get; set; }

        /// <summary>
        /// CreateNew receives this message. The id, creator, creation date and resolved type are
        /// then copied onto the model.
        /// </summary>
        public Form ToForm()
        {
            var form = Form.CreateNew(TenantId, this);
            form.Id = Id;
            form.SetCreatedBy(CreatedBy);
            form.SetCreatedDate(CreatedDate);
            form.FormType = FormType;
            return form;
        }
    }
}
