namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using PribeVio.TESSALink.Model.Roles;
    using System.Threading.Tasks;

    /// <summary>
    /// Role domain service contract
    /// </summary>
    public interface IRoleDomainService : IDomainService
    {
        /// <summary>
        /// Creates the new.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="role">The role.</param>
        /// <returns></returns>
        Task<IRole> CreateNew(string tenantId, IRole role);

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <returns></returns>
        Task<IRole[]> GetAll(string tenantId);

        /// <summary>
        /// Gets the by name.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        Task<IRole[]> GetByName(string tenantId, string name);

        /// <summary>
        /// Removes the by id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        Task RemoveById(string tenantId, string id);

        /// <summary>
        /// Updates the specified tenant id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="id">The id.</param>
        /// <param name="newRole">The new role.</param>
        /// <returns></returns>
        Task<IRole> Update(string tenantId, string id, IRole newRole);
    }
}
