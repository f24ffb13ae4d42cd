using PribeVio.Ignite.Messages.Reporting;
using PribeVio.TESSALink.Model.Reports.Administrative;

namespace PribeVio.TESSALink.WebApi.Messages.Reports.Administrative
{
    /// <summary>
    /// Request body of the administrative report. It reads as IAdministrativeReportInputParameter,
    /// so the report takes it as its parameters.
    /// </summary>
    public interface IAdministrativeReportInputMessage : IReportInputMessage, IAdministrativeReportInputParameter
    {
    }
}
