using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Forms;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.Forms
{
    /// <summary>
    /// Fields of the form message, shared by its input and output forms.
    /// </summary>
    public interface IFormMessage : IMessage
    {
        bool AllowPassFormIfAttributeIsOutOfRange { get; set; }
        FormAsset Asset { get; set; }
        Attachment[] Attachments { get; set; }
        DateTime? CompletedDate { get; set; }
        bool CreateAssetAttributesIfNotExist { get; set; }
        DateTime? CreatedDate { get; set; }
        string CreatedBy { get; set; }
        string CustPO { get; set; }
        Attachment Diagram { get; set; }
        bool FailFormIfOneFieldFails { get; set; }
        FormSection[] FormSections { get; set; }
        string FormTemplateId { get; set; }
        IdNameValueObject FormType { get; set; }
        string FormTypeId { get; set; }
        bool HasAttributeFields { get; }
        bool IsAllPassFailFieldsPassed { get; }
        bool IsAllRequiredFieldsFilled { get; }
        bool IsPartOfWorkflow { get; }
        bool IsPassFail { get; set; }
        bool IsTestBenchForm { get; set; }
        string LocationAtTimeOfInspectionFullName { get; }
        string ModifiedBy { get; set; }
        DateTime? ModifiedDate { get; set; }
        string Name { get; set; }
        string Order { get; set; }
        bool PassFormIfAllFieldsPass { get; set; }
        string PerformedBy { get; set; }
        string ReportTitle { get; set; }
        string ScheduleId { get; set; }
        FormStatus Status { get; set; }
        string WorkflowId { get; set; }
        string WorkflowNodeId { get; set; }
    }
}
