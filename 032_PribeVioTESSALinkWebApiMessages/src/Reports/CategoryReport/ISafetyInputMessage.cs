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
        string[] AssetIds { get; set; }
        string AssetNumber { get; set; }
        bool AssetNumberExact { get; set; }
        string AssetNumberOperation { get; set; }
        string AssetSerialNumber { get; set; }
        bool AssetSerialNumberExact { get; set; }
        string AssetSerialNumberOperation { get; set; }
        IdNameValueObject[] Attributes { get; set; }
        string Comments { get; set; }
        DateTime? CompletedDateEnd { get; set; }
        DateTime? CompletedDateStart { get; set; }
        string CustPO { get; set; }
        bool CustPOExact { get; set; }
        string CustPOOperation { get; set; }
        string Description { get; set; }
        IForm[] Forms { get; set; }
        IdNameValueObject FormTemplate { get; set; }
        string[] FormTemplateIds { get; set; }
        IdNameValueObject FormType { get; set; }
        string[] Ids { get; set; }
        IdNameValueObject Location { get; set; }
        IdNameValueObject[] Locations { get; set; }
        bool MultipleOrder { get; set; }
        string Order { get; set; }
        bool OrderExact { get; set; }
        string OrderOperation { get; set; }
        string[] Orders { get; set; }
        ReportOutputFormat OutputFormat { get; set; }
        IdNameValueObject Owner { get; set; }
        string PerformedBy { get; set; }
        bool PMAI { get; set; }
        string ReportTemplateId { get; set; }
        bool SearchAssetCurrentState { get; set; }
        bool ShowDateTime { get; set; }
        bool ShowParameters { get; set; }
        bool ShowUser { get; set; }
        FormStatus? Status { get; set; }
        TagAssociation[] Tags { get; set; }
        int TimeZoneOffset { get; set; }
    }
}
