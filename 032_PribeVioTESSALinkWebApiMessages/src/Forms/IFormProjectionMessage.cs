using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Forms;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.Forms
{
    /// <summary>
    /// Fields of the form projection message, shared by its input and output forms.
    /// </summary>
    public interface IFormProjectionMessage : IMessage
    {
        bool AllowPassFormIfAttributeIsOutOfRange { get; set; }
        FormAsset Asset { get; set; }
        DateTime? CompletedDate { get; set; }
        bool CreateAssetAttributesIfNotExist { get; set; }
        DateTime? CreatedDate { get; set; }
        string CreatedBy { get; set; }
        string CustPO { get; set; }
        bool FailFormIfOneFieldFails { get; set; }
        string FormTemplateId { get; set; }
        Ignite.IdNameValueObject FormType { get; set; }
        string FormTypeId { get; set; }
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
