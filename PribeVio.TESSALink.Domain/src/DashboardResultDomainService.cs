using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Dashboards;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// Dashboard Result domain service.
    /// </summary>
    /// <seealso cref="PribeVio.Ignite.DomainService{PribeVio.TESSALink.Model.Dashboards.DashboardResult}" />
    /// <seealso cref="PribeVio.TESSALink.Domain.IDashboardResultDomainService" />
    public class DashboardResultDomainService : DomainService<DashboardResult>, IDashboardResultDomainService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DashboardResultDomainService"/> class.
        /// </summary>
        /// <param name="applicationContext">The environment context.</param>
        public DashboardResultDomainService(IApplicationContext applicationContext)
            : base(applicationContext)
        {
        }

        /// <summary>
        /// Creates or updates the specified tenant identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="dashboardResult">The dashboard result.</param>
        /// <returns>IDashboardResult.</returns>
        public async Task<IDashboardResult> CreateOrUpdate(string tenantId, IDashboardResult dashboardResult)
        {
            // Built before the lookup but used only on the insert path.
            var newResult = DashboardResult.CreateNew(tenantId, dashboardResult);
            // At most one result per tenant and dashboard is assumed; if several exist, only the
            // first returned is updated.
            var existingResult = (await Repository
                .Find(
                    x => x.TenantId == tenantId && x.DashboardId == dashboardResult.DashboardId,
                    callerMethodName: nameof(CreateOrUpdate)
                    )).FirstOrDefault();

            if (existingResult != null)
            {
                // Update already clears the tenant's cache; it is cleared again here after the
                // update completes.
                var response = await Update(tenantId, existingResult.Id, dashboardResult);

                // Clear the cached results so any new requests
                // will load the latest data from the datastore
                ClearItemFromCache(tenantId);

                return response;
            }

            var result = await Repository.Add(tenantId, newResult, nameof(CreateOrUpdate));

            ClearItemFromCache(tenantId);
            ClearItemFromCache($"{tenantId}_{dashboardResult.DashboardId}");

            return result;
        }

        /// <summary>
        /// Gets the by dashboard identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="dashboardId">The dashboard identifier.</param>
        /// <returns>IDashboardResult.</returns>
        public async Task<IDashboardResult> GetByDashboardId(string tenantId, string dashboardId)
        {
            // The cache key combines the tenant and dashboardId so each dashboard's result is
            // cached separately.
            return await GetResultFromCache($"{tenantId}_{dashboardId}", ApplicationOptions.MemoryCacheOptions.CachingTimeinMinutesLarge, 
                async () =>
                {
                    // Returns null when the tenant has no result for this dashboard.
                    return (await Repository
                        .Find(
                            tenantId,
                            n => n.DashboardId == dashboardId,
                            callerMethodName: nameof(GetByDashboardId)
                    )).FirstOrDefault();
                });
        }

        /// <summary>
        /// Updates the specified tenant identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="dashboardResult">The dashboard result.</param>
        /// <returns>IDashboardResult.</returns>
        public async Task<IDashboardResult> Update(string tenantId, string id, IDashboardResult dashboardResult)
        {
            // A missing id returns null, and the Update call on the next line then throws.
            var existingResult = await Repository.FindById(tenantId, id, nameof(Update));
            existingResult = existingResult.Update(dashboardResult);

            // The stored record keeps its own Id; the incoming result's content is merged onto it
            // by its Update method.
            await Repository.Update(tenantId, existingResult.Id, existingResult, nameof(Update));

            ClearItemFromCache(tenantId);
            ClearItemFromCache($"{tenantId}_{existingResult.DashboardId}");

            return existingResult;
        }
    }
}
