namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using PribeVio.TESSALink.Model.CustomReports;
    using PribeVio.TESSALink.Model.Tenants;

    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Represents a domain service for managing Custom Reports.
    /// </summary>
    public class CustomReportDomainService : DomainService<CustomReport>, ICustomReportDomainService
    {
        /// <summary>
        /// Constructs a new CustomReportDomainService
        /// </summary>
        /// <param name="applicationContext"></param>
        public CustomReportDomainService(IApplicationContext applicationContext) : base(applicationContext)
        {

        }

        /// <summary>
        /// Gets all Reports applicable for the given tenant
        /// </summary>
        /// <returns></returns>
        public async Task<ICustomReport[]> GetAll(string tenantId)
        {
            // Filters on the TenantId field rather than the tenant-scoped overload used by
            // GetByCode, and applies no managing-tenant fallback.
            return await Repository.Find(x => x.TenantId == tenantId, x => x.Code);
        }

        /// <summary>
        /// Returns the Report for the code based on the tenantid
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public async Task<ICustomReport[]> GetByCode(string tenantId, string code)
        {
            // Scoped by tenant, so a tenant's own report with this code takes precedence over any
            // report of its managing tenant.
            var result = await Repository.Find(tenantId, x => (x.Code == code), x => x.Code);
            if (result == null || result.Length == 0)
            {
                var tenant = await UnitOfWork.GetRepository<Tenant>().FindById(Tenant.Any, tenantId);
                if (tenant != null && tenant.CustomerOf != null && tenant.CustomerOf.Length == 1)
                {
                    // Falls back to the managing tenant's reports only when exactly one managing
                    // tenant is listed; with none or several, the empty first result is returned
                    // unchanged.
                    result = await Repository.Find(tenant.CustomerOf.First(), x => (x.Code == code), x => x.Code);
                }
            }
            return result;
        }
    }
}
