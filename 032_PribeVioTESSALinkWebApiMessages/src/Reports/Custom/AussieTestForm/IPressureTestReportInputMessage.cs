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
        new string AssetNumber { get; set; }
        new bool AssetNumberExact { get; set; }
        new string AssetNumberOperation { get; set; }
        new string AssetSerialNumber { get; set; }
        new bool AssetSerialNumberExact { get; set; }
        new string AssetSerialNumberOperation { get; set; }
        new DateTime? CompletedDateEnd { get; set; }
        new DateTime? CompletedDateStart { get; set; }
        new string CustPO { get; set; }
        new bool CustPOExact { get; set; }
        new string CustPOOperation { get; set; }
        new IdNameValueObject FormTemplate { get; set; }
        new IdNameValueObject FormType { get; set; }
        new IdNameValueObject Location { get; set; }
        new bool MultipleOrder { get; set; }
        new string Order { get; set; }
        new bool OrderExact { get; set; }
        new string OrderOperation { get; set; }
        new string[] Orders { get; set; }
        new PribeVio.Ignite.Jobs.Reporting.ReportOutputFormat OutputFormat { get; set; }
        new IdNameValueObject Owner { get; set; }
        new string PerformedBy { get; set; }
        new string ReportTemplateId { get; set; }
        new bool SearchAssetCurrentState { get; set; }
        new FormStatus? Status { get; set; }
        new TagAssociation[] Tags { get; set; }
        new int TimeZoneOffset { get; set; }
    }
}
