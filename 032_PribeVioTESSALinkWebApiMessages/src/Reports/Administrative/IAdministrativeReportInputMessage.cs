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
        DateTime EndDate { get; set; }
        PribeVio.Ignite.Jobs.Reporting.ReportOutputFormat OutputFormat { get; set; }
        DateTime RefDate { get; set; }
        string ScheduleName { get; set; }
        object SourceFile { get; set; }
        DateTime StartDate { get; set; }
        string[] TenantIds { get; set; }
        int TimeZoneOffset { get; set; }
    }
}
