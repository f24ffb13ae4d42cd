using PribeVio.Ignite;
using PribeVio.Ignite.Messages.Reporting;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.CustomReport.IxvaRo;
using PribeVio.TESSALink.Model.Tags;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.Reports.Custom.AussieTestForm
{
    /// <summary>
    /// Request body of the pressure test report. It reads as IPressureTestReportInputParameters, so
    /// the report takes it as its parameters.
    /// </summary>
    public interface IPressureTestReportInputMessage : IReportInputMessage, IPressureTestReportInputParameters
    {
        string AssetNumber { get; set; }
        bool AssetNumberExact { get; set; }
        string AssetNumberOperation { get; set; }
        string AssetSerialNumber { get; set; }
        bool AssetSerialNumberExact { get; set; }
        string AssetSerialNumberOperation { get; set; }
        DateTime? CompletedDateEnd { get; set; }
        DateTime? CompletedDateStart { get; set; }
        string CustPO { get; set; }
        bool CustPOExact { get; set; }
        string CustPOOperation { get; set; }
        IdNameValueObject FormTemplate { get; set; }
        IdNameValueObject FormType { get; set; }
        IdNameValueObject Location { get; set; }
        bool MultipleOrder { get; set; }
        string Order { get; set; }
        bool OrderExact { get; set; }
        string OrderOperation { get; set; }
        string[] Orders { get; set; }
        PribeVio.Ignite.Jobs.Reporting.ReportOutputFormat OutputFormat { get; set; }
        IdNameValueObject Owner { get; set; }
        string PerformedBy { get; set; }
        string ReportTemplateId { get; set; }
        bool SearchAssetCurrentState { get; set; }
        FormStatus? Status { get; set; }
        TagAssociation[] Tags { get; set; }
        int TimeZoneOffset { get; set; }
    }
}
