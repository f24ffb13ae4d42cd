using PribeVio.Ignite.Messages.Reporting;
using PribeVio.TESSALink.Model.Reports.CategoryReport;

namespace PribeVio.TESSALink.WebApi.Messages.Reports.CategoryReport
{
    /// <summary>
    /// Request body of the category report. It reads as ICategoryReportInputParameter, so the
    /// report takes it as its parameters.
    /// </summary>
    public interface ICategoryReportInputMessage : IReportInputMessage, ICategoryReportInputParameter
    {
    }
}
