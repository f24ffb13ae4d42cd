using PribeVio.Ignite;
using PribeVio.Ignite.Messages.Reporting;
using PribeVio.TESSALink.Model.Reports;
using PribeVio.TESSALink.Model.Reports.Administrative;
using PribeVio.TESSALink.Model.Reports.AssetReport;
using PribeVio.TESSALink.Model.Reports.CategoryReport;
using PribeVio.TESSALink.Model.Reports.CustomReport.IxvaRo;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Tags;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.Reports
{
    /// <summary>
    /// Request body of the asset report. It reads as IAssetReportInputParameter, so the report
    /// takes it as its parameters.
    /// </summary>
    public interface IAssetReportInputMessage : IReportInputMessage, IAssetReportInputParameter
    {
        new string Barcode { get; set; }
        new string ChipId { get; set; }
        new DateTime? CreationDateEnd { get; set; }
        new DateTime? CreationDateStart { get; set; }
        new string CurrentStatus { get; set; }
        new DateTime? DateOfManufactureEnd { get; set; }
        new DateTime? DateOfManufactureStart { get; set; }
        new string Description { get; set; }
        new DateTime? ExpiryDateEnd { get; set; }
        new DateTime? ExpiryDateStart { get; set; }
        new string[] Ids { get; set; }
        new DateTime? InServiceDateEnd { get; set; }
        new DateTime? InServiceDateStart { get; set; }
        new IdNameValueObject Location { get; set; }
        new IdNameValueObject[] Locations { get; set; }
        new IdNameValueObject Manufacturer { get; set; }
        new string ModelNumber { get; set; }
        new bool ModelNumberExact { get; set; }
        new string ModelNumberOperation { get; set; }
        new string Number { get; set; }
        new bool NumberExact { get; set; }
        new string NumberOperation { get; set; }
        new PribeVio.Ignite.Jobs.Reporting.ReportOutputFormat OutputFormat { get; set; }
        new IdNameValueObject Owner { get; set; }
        new string PartialNumber { get; set; }
        new bool PartialNumberExact { get; set; }
        new string PartialNumberOperation { get; set; }
        new string ReportTemplateId { get; set; }
        new string SerialNumber { get; set; }
        new bool SerialNumberExact { get; set; }
        new string SerialNumberOperation { get; set; }
        new bool ShowDateTime { get; set; }
        new bool ShowParameters { get; set; }
        new bool ShowUser { get; set; }
        new IdNameValueObject[] Tags { get; set; }
        new int TimeZoneOffset { get; set; }
    }
}
