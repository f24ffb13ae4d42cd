using PribeVio.Ignite.Messages.Reporting;
using PribeVio.TESSALink.Model.Reports.Safety;

namespace PribeVio.TESSALink.WebApi.Messages.Reports.CategoryReport
{
    /// <summary>
    /// Request body of the cert check flag report. It reads as ICertCheckFlagReportInputParameters,
    /// so the report takes it as its parameters.
    /// </summary>
    public interface ICertCheckFlagInputMessage : IReportInputMessage, ICertCheckFlagReportInputParameters
    {
    }
}
