using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.Safety.PeriodicAssetsReport;

namespace PribeVio.TESSALink.Domain.Reports.CertBook.RedToGreen
{
    /// <summary>
    /// Contract of the red to green report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface IRedToGreenReportDomainService : IReportDomainService<IPeriodicAssetsReportInputParameters>
    {
    }
}
