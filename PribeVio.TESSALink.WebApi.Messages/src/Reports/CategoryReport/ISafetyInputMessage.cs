using PribeVio.Ignite.Messages.Reporting;
using PribeVio.TESSALink.Model.Reports.Safety;

namespace PribeVio.TESSALink.WebApi.Messages.Reports.CategoryReport
{
    /// <summary>
    /// Request body of the safety report. It reads as ISafetyReportInputParameters, so the report
    /// takes it as its parameters.
    /// </summary>
    public interface ISafetyInputMessage : IReportInputMessage, ISafetyReportInputParameters
    {
    }
}
