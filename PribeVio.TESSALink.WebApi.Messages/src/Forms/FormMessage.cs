/*
 * Abstract base with the fields of a filled-in form: asset, sections, attachments, template and
 * type ids, workflow links, dates and people. Most members map straight to JSON keys. The resolved
 * form type, the computed flags and the location name are ignored by the serializer. The output
 * subclass hides several of them with versions that JSON can see.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Forms;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.Forms
{
    public abstract class FormMessage<T> : Message<T>, IFormMessage
    {
        [JsonProperty("allowPassFormIfAttributeIsOutOfRange")]
        public bool AllowPassFormIfAttributeIsOutOfRange { get; set; }
        [JsonProperty("asset")]
        public FormAsset Asset { get; set; }
        [JsonProperty("attachments")]
        public Attachment[] Attachments { get; set; }
        /// <summary>
        /// Nullable dates stay null when their key is missing.
        /// </summary>
        [JsonProperty("completedDate")]
        public DateTime? CompletedDate { get; set; }
        [JsonProperty("createAssetAttributesIfNotExist")]
        public bool CreateAssetAttributesIfNotExist { get; set; }
        [JsonProperty("createdDate")]
        public DateTime? CreatedDate { get; set; }
        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }
        [JsonProperty("custPO")]
        public string CustPO { get; set; }
        [JsonProperty("diagram")]
        public Attachment Diagram { get; set; }
        [JsonProperty("failFormIfOneFieldFails")]
        public bool FailFormIfOneFieldFails { get; set; }
        [JsonProperty("formSections")]
        public FormSection[] FormSections { get; set; }
        [JsonProperty("formTemplateId")]
        public string FormTemplateId { get; set; }
        /// <summary>
        /// Only FormTypeId travels in JSON; code sets the resolved type.
        /// </summary>
        [JsonIgnore]
        public IdNameValueObject FormType { get; set; }
        [JsonProperty("formTypeId")]
        public string FormTypeId { get; set; }
        /// <summary>
        /// Returns false on this type, and the next two flags return true. FormOutputMessage hides
        /// this one with a value computed from the sections.
        /// </summary>
        [JsonIgnore]
        public bool HasAttributeFields { get => false; }
        [JsonIgnore]
        public bool IsAllPassFailFieldsPassed { get => true; }
        [JsonIgnore]
        public bool IsAllRequiredFieldsFilled { get => true; }
        /// <summary>
        /// Checks only for null or empty: a WorkflowId of "" gives false, while " " gives true.
        /// </summary>
        [JsonIgnore]
        public bool IsPartOfWorkflow { get => !string.IsNullOrEmpty(WorkflowId); }
        [JsonProperty("isPassFail")]
        public bool IsPassFail { get; set; }
        [JsonProperty("isTestBenchForm")]
        public bool IsTestBenchForm { get; set; }
        /// <summary>
        /// With both locations set, parent "Building A" and location "Floor 2" give "Building A /
        /// Floor 2". With only Location set, it gives just that name. With no Asset, no Location,
        /// or only ParentLocation, it gives an empty string.
        /// </summary>
        [JsonIgnore]
        public string LocationAtTimeOfInspectionFullName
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
        [JsonProperty("modifiedBy")]
        public string ModifiedBy { get; set; }
        [JsonProperty("modifiedDate")]
        public DateTime? ModifiedDate { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("order")]
        public string Order { get; set; }
        [JsonProperty("passFormIfAllFieldsPass")]
        public bool PassFormIfAllFieldsPass { get; set; }
        [JsonProperty("performedBy")]
        public string PerformedBy { get; set; }
        /// <summary>
        /// Capped at 150 characters but, unlike the template's, not required, so null passes.
        /// </summary>
        [StringLength(150)]
        [JsonProperty("reportTitle")]
        public string ReportTitle { get; set; }
        [JsonProperty("scheduleId")]
        public string ScheduleId { get; set; }
        [JsonProperty("status")]
        public FormStatus Status { get; set; }
        [JsonProperty("workflowId")]
        public string WorkflowId { get; set; }
        [JsonProperty("workflowNodeId")]
        public string WorkflowNodeId { get; set; }
    }
}
