using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Messages.Reporting;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.CategoryReport;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Tags;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.Reports.CategoryReport
{
    /// <summary>
    /// Request body of the safety report. It reads as ISafetyReportInputParameters, so the report
    /// takes it as its parameters.
    /// </summary>
    public interface ISafetyInputMessage : IReportInputMessage, ISafetyReportInputParameters
    {
        new string[] AssetIds { get; set; }
        new string AssetNumber { get; set; }
        new bool AssetNumberExact { get; set; }
        new string AssetNumberOperation { get; set; }
        new string AssetSerialNumber { get; set; }
        new bool AssetSerialNumberExact { get; set; }
        new string AssetSerialNumberOperation { get; set; }
        new IdNameValueObject[] Attributes { get; set; }
        new string Comments { get; set; }
        new DateTime? CompletedDateEnd { get; set; }
        new DateTime? CompletedDateStart { get; set; }
        new string CustPO { get; set; }
        new bool CustPOExact { get; set; }
        new string CustPOOperation { get; set; }
        new string Description { get; set; }
        new IForm[] Forms { get; set; }
        new IdNameValueObject FormTemplate { get; set; }
        new string[] FormTemplateIds { get; set; }
        new IdNameValueObject FormType { get; set; }
        new string[] Ids { get; set; }
        new IdNameValueObject Location { get; set; }
        new IdNameValueObject[] Locations { get; set; }
        new bool MultipleOrder { get; set; }
        new string Order { get; set; }
        new bool OrderExact { get; set; }
        new string OrderOperation { get; set; }
        new string[] Orders { get; set; }
        new ReportOutputFormat OutputFormat { get; set; }
        new IdNameValueObject Owner { get; set; }
        new string PerformedBy { get; set; }
        new bool PMAI { get; set; }
        new string ReportTemplateId { get; set; }
        new bool SearchAssetCurrentState { get; set; }
        new bool ShowDateTime { get; set; }
        new bool ShowParameters { get; set; }
        new bool ShowUser { get; set; }
        new FormStatus? Status { get; set; }
        new TagAssociation[] Tags { get; set; }
        new int TimeZoneOffset { get; set; }
    }
}
