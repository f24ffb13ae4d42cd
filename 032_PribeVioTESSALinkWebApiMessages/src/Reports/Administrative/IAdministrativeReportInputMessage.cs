using PribeVio.Ignite.Messages.Reporting;
using PribeVio.TESSALink.Model.Reports.Administrative;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.Reports.Administrative
{
    /// <summary>
    /// Request body of the administrative report. It reads as IAdministrativeReportInputParameter,
    /// so the report takes it as its parameters.
    /// </summary>
    public interface IAdministrativeReportInputMessage : IReportInputMessage, IAdministrativeReportInputParameter
    {
        new DateTime EndDate { get; set; }
        new PribeVio.Ignite.Jobs.Reporting.ReportOutputFormat OutputFormat { get; set; }
        new DateTime RefDate { get; set; }
        new string ScheduleName { get; set; }
        new object SourceFile { get; set; }
        new DateTime StartDate { get; set; }
        new string[] TenantIds { get; set; }
        new int TimeZoneOffset { get; set; }
    }
}
