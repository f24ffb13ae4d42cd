using PribeVio.Ignite.Messages.Reporting;
using PribeVio.TESSALink.Model.Reports.AssetReport;

namespace PribeVio.TESSALink.WebApi.Messages.Reports
{
    /// <summary>
    /// Request body of the asset report. It reads as IAssetReportInputParameter, so the report
    /// takes it as its parameters.
    /// </summary>
    public interface IAssetReportInputMessage : IReportInputMessage, IAssetReportInputParameter
    {
    }
}
