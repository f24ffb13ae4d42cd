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
        string Barcode { get; set; }
        string ChipId { get; set; }
        DateTime? CreationDateEnd { get; set; }
        DateTime? CreationDateStart { get; set; }
        string CurrentStatus { get; set; }
        DateTime? DateOfManufactureEnd { get; set; }
        DateTime? DateOfManufactureStart { get; set; }
        string Description { get; set; }
        DateTime? ExpiryDateEnd { get; set; }
        DateTime? ExpiryDateStart { get; set; }
        string[] Ids { get; set; }
        DateTime? InServiceDateEnd { get; set; }
        DateTime? InServiceDateStart { get; set; }
        IdNameValueObject Location { get; set; }
        IdNameValueObject[] Locations { get; set; }
        IdNameValueObject Manufacturer { get; set; }
        string ModelNumber { get; set; }
        bool ModelNumberExact { get; set; }
        string ModelNumberOperation { get; set; }
        string Number { get; set; }
        bool NumberExact { get; set; }
        string NumberOperation { get; set; }
        PribeVio.Ignite.Jobs.Reporting.ReportOutputFormat OutputFormat { get; set; }
        IdNameValueObject Owner { get; set; }
        string PartialNumber { get; set; }
        bool PartialNumberExact { get; set; }
        string PartialNumberOperation { get; set; }
        string ReportTemplateId { get; set; }
        string SerialNumber { get; set; }
        bool SerialNumberExact { get; set; }
        string SerialNumberOperation { get; set; }
        bool ShowDateTime { get; set; }
        bool ShowParameters { get; set; }
        bool ShowUser { get; set; }
        IdNameValueObject[] Tags { get; set; }
        int TimeZoneOffset { get; set; }
    }
}
