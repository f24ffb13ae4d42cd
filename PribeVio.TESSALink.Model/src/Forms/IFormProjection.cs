/*
 * Read-only fields of a form without its sections and attachments, which IForm adds. It repeats by
 * name the form template's pass and fail flags, its type, name and report title. It links back
 * through FormTemplateId and a schedule id, and it holds workflow and node ids next to
 * IsPartOfWorkflow.
 */
using PribeVio.Ignite;

using System;

namespace PribeVio.TESSALink.Model.Forms
{
    public interface IFormProjection : IAggregateRoot
    {
        bool AllowPassFormIfAttributeIsOutOfRange { get; }

        FormAsset Asset { get; }

        DateTime? CompletedDate { get; }

        bool CreateAssetAttributesIfNotExist { get; }

        string CreatedBy { get; }

        DateTime? CreatedDate { get; }

        string CustPO { get; }

        bool FailFormIfOneFieldFails { get; }

        string FormTemplateId { get; }

        IdNameValueObject FormType { get; }

        string FormTypeId { get; }

        bool IsPartOfWorkflow { get; }

        bool IsPassFail { get; }

        bool IsTestBenchForm { get; }

        string LocationAtTimeOfInspectionFullName { get; }

        string ModifiedBy { get; }

        DateTime? ModifiedDate { get; }

        string Name { get; }

        string Order { get; }

        bool PassFormIfAllFieldsPass { get; }

        string PerformedBy { get; }

        string ReportTitle { get; }

        string ScheduleId { get; }

        /// <summary>
        /// Non-nullable, so an unset status is InProgress, the zero member.
        /// </summary>
        FormStatus Status { get; }

        string WorkflowId { get; }

        string WorkflowNodeId { get; }
    }


}
