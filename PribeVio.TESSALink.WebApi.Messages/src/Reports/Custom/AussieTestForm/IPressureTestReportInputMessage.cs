using PribeVio.Ignite.Messages.Reporting;
using PribeVio.TESSALink.Model.Reports.CustomReport.IxvaRo;

namespace PribeVio.TESSALink.WebApi.Messages.Reports.Custom.AussieTestForm
{
    /// <summary>
    /// Request body of the pressure test report. It reads as IPressureTestReportInputParameters, so
    /// the report takes it as its parameters.
    /// </summary>
    public interface IPressureTestReportInputMessage : IReportInputMessage, IPressureTestReportInputParameters
    {
    }
}
