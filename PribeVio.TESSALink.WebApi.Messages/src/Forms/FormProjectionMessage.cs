/*
 * Abstract base for a form with fewer members. It has the same header, status, workflow and
 * pass-fail fields as FormMessage<T>, but no sections, attachments or diagram, and none of the
 * flags computed from fields. The resolved form type, the workflow flag and the location name are
 * ignored by the serializer. FormProjectionOutputMessage re-declares them for JSON.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Forms;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.Forms
{
    public abstract class FormProjectionMessage<T> : Message<T>, IFormProjectionMessage
    {
        [JsonProperty("allowPassFormIfAttributeIsOutOfRange")]
        public bool AllowPassFormIfAttributeIsOutOfRange { get; set; }
        [JsonProperty("asset")]
        public FormAsset Asset { get; set; }
        /// <summary>
        /// Completed, created and modified dates are nullable, so a missing key leaves null instead
        /// of DateTime.MinValue.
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
        [JsonProperty("failFormIfOneFieldFails")]
        public bool FailFormIfOneFieldFails { get; set; }
        [JsonProperty("formTemplateId")]
        public string FormTemplateId { get; set; }
        /// <summary>
        /// Resolved type, set in code; on the wire only formTypeId appears.
        /// </summary>
        [JsonIgnore]
        public Ignite.IdNameValueObject FormType { get; set; }
        [JsonProperty("formTypeId")]
        public string FormTypeId { get; set; }
        /// <summary>
        /// True for any non-empty WorkflowId, such as "abc"; null or "" gives false.
        /// </summary>
        [JsonIgnore]
        public bool IsPartOfWorkflow { get => !string.IsNullOrEmpty(WorkflowId); }
        [JsonProperty("isPassFail")]
        public bool IsPassFail { get; set; }
        [JsonProperty("isTestBenchForm")]
        public bool IsTestBenchForm { get; set; }
        /// <summary>
        /// Builds "Parent / Location" from the asset's names when both locations exist, for example
        /// "North / 3". A Location alone yields its name. A missing Asset or Location yields an
        /// empty string, even if ParentLocation is set.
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
        /// At most 150 characters when present; null is allowed.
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
