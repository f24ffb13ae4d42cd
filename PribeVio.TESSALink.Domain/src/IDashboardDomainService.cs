/*
 * Declares dashboard reads for one tenant, for all tenants, or by id. Two overloads produce an
 * IDashboardResult, one from a dashboard id and one from a Dashboard instance. The interface does
 * not extend IDomainService.
 */
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Dashboards;

namespace PribeVio.TESSALink.Domain {
    public interface IDashboardDomainService {
        Task<IDashboard[]> Get(string tenantId, bool onlyAllowed);
        Task<IDashboard[]> Get();
        Task<IDashboard> GetById(string tenantId, string dashboardId);
        Task<IDashboardResult> GenerateCertBoardDashboard(string tenantId, string dashboardId);
        Task<IDashboardResult> GenerateCertBoardDashboard(string tenantId, Dashboard dashboard);
    }
}
