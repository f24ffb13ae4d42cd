using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Messages.Reporting;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.AssetWithAttribute;
using PribeVio.TESSALink.Model.Reports.CategoryReport;
using PribeVio.TESSALink.Model.Tags;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.Reports.CategoryReport
{
    /// <summary>
    /// Request body of the category report. It reads as ICategoryReportInputParameter, so the
    /// report takes it as its parameters.
    /// </summary>
    public interface ICategoryReportInputMessage : IReportInputMessage, ICategoryReportInputParameter
    {
        new ReportOutputFormat OutputFormat { get; set; }
        new string Parameter1 { get; set; }
        new string Parameter2 { get; set; }
        new int TimeZoneOffset { get; set; }
    }
}
