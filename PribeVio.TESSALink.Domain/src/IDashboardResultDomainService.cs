/*
 * Declares tenant-scoped dashboard results: a lookup by dashboard id, a create-or-update call that
 * takes a whole result, and an update keyed by the result's own id.
 */
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Dashboards;

namespace PribeVio.TESSALink.Domain {
    public interface IDashboardResultDomainService {
        Task<IDashboardResult> GetByDashboardId(string tenantId, string dashboardId);
        Task<IDashboardResult> CreateOrUpdate(string tenantId, IDashboardResult dashboardResult);
        Task<IDashboardResult> Update(string tenantId, string id, IDashboardResult dashboardResult);
    }
}
