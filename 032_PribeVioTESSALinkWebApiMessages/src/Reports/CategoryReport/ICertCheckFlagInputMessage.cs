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
        string AssetNumber { get; set; }
        bool AssetNumberExact { get; set; }
        string AssetSerialNumber { get; set; }
        bool AssetSerialNumberExact { get; set; }
        DateTime? DateEnd { get; set; }
        DateTime? DateStart { get; set; }
        string Description { get; set; }
        IdNameValueObject Location { get; set; }
        IdNameValueObject[] Locations { get; set; }
        ReportOutputFormat OutputFormat { get; set; }
        IdNameValueObject Owner { get; set; }
        string ReportTemplateId { get; set; }
        string ScheduleName { get; set; }
        AssetStatusType[] Status { get; set; }
        TagAssociation[] Tags { get; set; }
        int TimeZoneOffset { get; set; }
    }
}
