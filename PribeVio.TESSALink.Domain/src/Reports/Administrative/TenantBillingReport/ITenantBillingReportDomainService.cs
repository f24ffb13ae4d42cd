using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.Administrative;

namespace PribeVio.TESSALink.Domain.Reports.Administrative.TenantBillingReport
{
    /// <summary>
    /// Contract of the tenant billing report, resolved by its own interface apart from the other reports that share the generic report interface.
    /// </summary>
    public interface ITenantBillingReportDomainService : IReportDomainService<IAdministrativeReportInputParameter>
    {
    }
}
