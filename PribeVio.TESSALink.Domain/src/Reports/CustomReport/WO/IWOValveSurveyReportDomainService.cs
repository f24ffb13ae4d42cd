using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.AssetReport;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.WO
{
    /// <summary>
    /// Contract of the wo valve survey report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface IWOValveSurveyReportDomainService : IReportDomainService<IAssetReportInputParameter>
    {
    }
}
