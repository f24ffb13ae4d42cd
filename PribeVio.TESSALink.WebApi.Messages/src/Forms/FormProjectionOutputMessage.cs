/*
 * Projection as returned to clients. It adds id, tenant and type data, makes the workflow flag and
 * location name visible in JSON, and builds a FormProjection model.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Forms;
using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.Forms
{
    public class FormProjectionOutputMessage : FormProjectionMessage<FormProjectionOutputMessage>, IFormProjectionOutputMessage
    {   
        [JsonProperty("formType")]
        public IdNameValueObject FormType { get; set; }        
        [JsonProperty("id")]
        public string Id { get; set; }
        /// <summary>
        /// The new members repeat the base logic. Code holding the object as
        /// FormProjectionMessage&lt;T&gt; reaches the base versions, which give the same values.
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
        /// Passes this message to CreateNew, then assigns Id and this class's FormType, which hides
        /// the base property of that name.
        /// </summary>
        public FormProjection ToFormProjection()
        {
            var formProjection = FormProjection.CreateNew(TenantId, this);
            formProjection.Id = Id;
            formProjection.FormType = FormType;
            return formProjection;
        }
    }
}
