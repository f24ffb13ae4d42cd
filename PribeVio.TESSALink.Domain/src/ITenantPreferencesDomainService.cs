namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using PribeVio.TESSALink.Model.TenantPreferences;
    using System.Threading.Tasks;

    /// <summary>
    /// Tenant Preferences domain service contract
    /// </summary>
    public interface ITenantPreferencesDomainService : IDomainService
    {
        /// <summary>
        /// Creates the new.
        /// </summary>
        /// <param name="tenantId">The tentant id.</param>
        /// <param name="preferences">The resource.</param>
        /// <returns></returns>
        Task<ITenantPreferences> CreateNew(string tenantId, ITenantPreferences preferences);

        /// <summary>
        /// Gets the resource by tenant.
        /// </summary>
        /// <returns></returns>
        Task<ITenantPreferences> GetByTenant(string tenantId);

        /// <summary>
        /// Removes the by id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        Task RemoveById(string tenantId, string id);

        /// <summary>
        /// Update a resource
        /// </summary>
        /// <param name="tenantId">The tentant id.</param>
        /// <param name="id">The unique identifier.</param>
        /// <param name="preferences">The resource.</param>
        /// <returns></returns>
        Task<ITenantPreferences> Update(string tenantId, string id, ITenantPreferences preferences);
    }
}
