using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.Administrative;

namespace PribeVio.TESSALink.Domain.Reports.Administrative.ActivityReport
{
    /// <summary>
    /// Contract of the activity report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface IActivityReportDomainService : IReportDomainService<IAdministrativeReportInputParameter>
    {
    }
}
