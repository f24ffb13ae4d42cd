using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Messages.Reporting;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Reports.AssetWithAttribute;
using PribeVio.TESSALink.Model.Reports.CategoryReport;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Tags;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.Reports.CategoryReport
{
    /// <summary>
    /// Request body of the cert check flag report. It reads as ICertCheckFlagReportInputParameters,
    /// so the report takes it as its parameters.
    /// </summary>
    public interface ICertCheckFlagInputMessage : IReportInputMessage, ICertCheckFlagReportInputParameters
    {
        new string AssetNumber { get; set; }
        new bool AssetNumberExact { get; set; }
        new string AssetSerialNumber { get; set; }
        new bool AssetSerialNumberExact { get; set; }
        new DateTime? DateEnd { get; set; }
        new DateTime? DateStart { get; set; }
        new string Description { get; set; }
        new IdNameValueObject Location { get; set; }
        new IdNameValueObject[] Locations { get; set; }
        new ReportOutputFormat OutputFormat { get; set; }
        new IdNameValueObject Owner { get; set; }
        new string ReportTemplateId { get; set; }
        new string ScheduleName { get; set; }
        new AssetStatusType[] Status { get; set; }
        new TagAssociation[] Tags { get; set; }
        new int TimeZoneOffset { get; set; }
    }
}
