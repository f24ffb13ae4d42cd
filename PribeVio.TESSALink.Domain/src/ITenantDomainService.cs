namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using PribeVio.TESSALink.Model.Tenants;
    using Newtonsoft.Json.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    /// <summary>
    /// Tenant domain service contract
    /// </summary>
    public interface ITenantDomainService : IDomainService
    {
        /// <summary>
        /// Assigns the customer.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="customerId">The customer id.</param>
        /// <returns></returns>
        Task<ITenant> AssignCustomer(string id, string customerId);

        /// <summary>
        /// Clears the branches.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <returns></returns>
        Task ClearBranches(string tenantId);

        /// <summary>
        /// Clears the cache.
        /// </summary>
        void ClearCache();

        /// <summary>
        /// Creates the new.
        /// </summary>
        /// <param name="tenant">The tenant.</param>
        /// <returns></returns>
        Task<ITenant> CreateNew(ITenant tenant);

        /// <summary>
        /// Creates the new customer.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="tenant">The tenant.</param>
        /// <returns></returns>
        Task<ITenant> CreateNewCustomer(string id, ITenant tenant);

        /// <summary>
        /// Creates the new reorder contact.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="contact">The contact.</param>
        /// <returns></returns>
        Task<ITenant> CreateNewReorderContact(string id, Contact contact);

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <returns></returns>
        Task<ITenant[]> GetAll();

        /// <summary>
        /// Gets all compact.
        /// </summary>
        /// <returns></returns>
        Task<TenantCompact[]> GetAllCompact();

        /// <summary>
        /// Gets the branches.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="recursive">if set to <c>true</c> [recursive].</param>
        /// <returns></returns>
        Task<ITenant[]> GetBranches(string tenantId, bool recursive = false);

        /// <summary>
        /// Gets the by id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        Task<ITenant> GetById(string id);

        /// <summary>
        /// Gets the by ids.
        /// </summary>
        /// <param name="ids">The ids.</param>
        /// <returns></returns>
        Task<ITenant[]> GetByIds(string[] ids);

        /// <summary>
        /// Gets the by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        Task<ITenant[]> GetByName(string name);

        /// <summary>
        /// Gets the child branches.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <returns></returns>
        Task<ITenant[]> GetChildBranches(string tenantId);

        /// <summary>
        /// Get a specific tenants customer
        /// </summary>
        /// <param name="id">Tenant Id</param>
        /// <param name="customerId">Customer Id</param>
        /// <returns>A tenant customer</returns>
        Task<ITenant> GetCustomerById(string id, string customerId);

        /// <summary>
        /// Get the customers for a specific tenant
        /// </summary>
        /// <param name="id">Tenant</param>
        /// <returns>Tenant customers</returns>
        Task<ITenant[]> GetCustomers(string id);

        /// <summary>
        /// Gets the customers and branches.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        Task<ITenant[]> GetCustomersAndBranches(string id);

        /// <summary>
        /// Get all tenants having id as customer or as eco circle participant or as branch of a customer of this tenant.
        /// </summary>
        /// <param name="tenantId">The if of tenant</param>
        /// <returns>Tenants</returns>
        Task<ITenant[]> GetCustomersBranchesAndEcoCircleParticipants(string tenantId);

        /// <summary>
        /// Gets the hierarchy branch ids.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <returns></returns>
        Task<string[]> GetHierarchyBranchIds(string tenantId);

        /// <summary>
        /// Get the parent tenants for a specific tenant
        /// </summary>
        /// <param name="id">The tenant</param>
        /// <returns>A list of tenants</returns>
        Task<ITenant[]> GetParentTenants(string id);

        /// <summary>
        /// Get the primary reorder contact for a specific tenant
        /// </summary>
        /// <param name="id">The tenant</param>
        /// <returns>The primary reorder contact</returns>
        Task<IContact> GetPrimaryReorderContact(string id);

        /// <summary>
        /// Use a tenant projection to limit the result set
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="recursive">if set to <c>true</c> [recursive].</param>
        /// <returns>Tenants</returns>
        Task<ITenantProjection[]> GetProjectedBranches(string tenantId, bool recursive = false);

        /// <summary>
        /// Gets all tenants of type customer that are offspring of a specific tenant.
        /// </summary>
        /// <param name="id">Tenant id.</param>
        /// <returns>A list of ITenantProjection[]</returns>
        Task<ITenantProjection[]> GetProjectedCustomers(string id);

        /// <summary>
        /// Gets the projected customers and branches.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        Task<ITenantProjection[]> GetProjectedCustomersAndBranches(string id);

        /// <summary>
        /// Get the reorder contacts for a specific tenant
        /// </summary>
        /// <param name="id">The tenant</param>
        /// <returns>A list of reorder contacts</returns>
        Task<IContact[]> GetReorderContacts(string id);

        /// <summary>
        /// Determines whether [is tenant on my branch hierarchy] [the specified tenant id].
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="recursive">if set to <c>true</c> [recursive].</param>
        /// <returns></returns>
        Task<bool> IsTenantOnMyBranchHierarchy(string tenantId, bool recursive = false);

        /// <summary>
        /// Opts the in attribute.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="attributeId">The attribute id.</param>
        /// <returns></returns>
        Task<ITenant> OptInAttribute(string tenantId, string attributeId);

        /// <summary>
        /// Opts the in manufacturer.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="manufacturerId">The manufacturer id.</param>
        /// <returns></returns>
        Task<ITenant> OptInManufacturer(string tenantId, string manufacturerId);

        /// <summary>
        /// Opts the in status.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The ID.</param>
        /// <returns></returns>
        Task<ITenant> OptInStatus(string tenantId, string id);

        /// <summary>
        /// Opts the in tag.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="tagId">The tag id.</param>
        /// <returns></returns>
        Task<ITenant> OptInTag(string tenantId, string tagId);

        /// <summary>
        /// Opts the out attribute.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="attributeId">The attribute id.</param>
        /// <returns></returns>
        Task<ITenant> OptOutAttribute(string tenantId, string attributeId);

        /// <summary>
        /// Opts the out custom status.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="customStatus">The custom status.</param>
        /// <returns></returns>
        Task<ITenant> OptOutCustomStatus(string tenantId, string customStatus);

        /// <summary>
        /// Opts the out manufacturer.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="manufacturerId">The manufacturer id.</param>
        /// <returns></returns>
        Task<ITenant> OptOutManufacturer(string tenantId, string manufacturerId);

        /// <summary>
        /// Opts the out tag.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="tagId">The tag id.</param>
        /// <returns></returns>
        Task<ITenant> OptOutTag(string tenantId, string tagId);

        /// <summary>
        /// Projects the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns></returns>
        Task<ITenantProjection[]> Project(Expression<System.Func<TenantProjection, bool>> expression);

        /// <summary>
        /// Projects the specified search criteria.
        /// </summary>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <returns></returns>
        Task<ITenantProjection[]> Project(Ignite.Search.ISearchCriteria<TenantProjection> searchCriteria);

        /// <summary>
        /// Projects the customers.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <param name="includeMyTenant">if set to <c>true</c> [include my tenant].</param>
        /// <param name="recursive">if set to <c>true</c> [recursive].</param>
        /// <returns></returns>
        Task<ITenantProjection[]> ProjectCustomers(string id, Ignite.Search.ISearchCriteria<TenantProjection> searchCriteria, bool includeMyTenant = false, bool recursive = false);

        /// <summary>
        /// Removes the by id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        Task RemoveById(string id);

        /// <summary>
        /// Remove a reorder contact to a specific tenant
        /// </summary>
        /// <param name="id">The tenant</param>
        /// <param name="contact">The contact</param>
        /// <returns>The updated tenant</returns>
        Task<ITenant> RemoveReorderContact(string id, Contact contact);

        /// <summary>
        /// Search.
        /// </summary>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <returns></returns>
        Task<ITenant[]> Search(Ignite.Search.ISearchCriteria<Tenant> searchCriteria);

        /// <summary>
        /// Searches the customers.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <param name="includeMyTenant">if set to <c>true</c> [include my tenant].</param>
        /// <param name="recursive">if set to <c>true</c> [recursive].</param>
        /// <returns></returns>
        Task<ITenant[]> SearchCustomers(string id, Ignite.Search.ISearchCriteria<Tenant> searchCriteria, bool includeMyTenant = false, bool recursive = false);

        /// <summary>
        /// Searches the only parents.
        /// </summary>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <returns></returns>
        Task<ITenant[]> SearchOnlyParents(Ignite.Search.ISearchCriteria<Tenant> searchCriteria);

        /// <summary>
        /// Sets the as licensed.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <returns></returns>
        Task<ITenant> SetAsLicensed(string tenantId);

        /// <summary>
        /// Sets the as unlicensed.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <returns></returns>
        Task<ITenant> SetAsUnlicensed(string tenantId);

        /// <summary>
        /// Unassigns the customer.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="customerId">The customer id.</param>
        /// <returns></returns>
        Task<ITenant> UnassignCustomer(string id, string customerId);

        /// <summary>
        /// Updates the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="tenant">The tenant.</param>
        /// <returns></returns>
        Task<ITenant> Update(string id, ITenant tenant);

        /// <summary>
        /// Update the corporate contact for a specific tenant
        /// </summary>
        /// <param name="id">The tenant</param>
        /// <param name="contact">The contact</param>
        /// <returns>The updated tenant</returns>
        Task<ITenant> UpdateCorporateContact(string id, Contact contact);

        /// <summary>
        /// Updates the customer.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="customerId">The customer id.</param>
        /// <param name="customer">The customer.</param>
        /// <returns></returns>
        Task<ITenant> UpdateCustomer(string id, string customerId, ITenant customer);
    }
}
