namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using PribeVio.TESSALink.Model.UserPreferences;
    using System.Threading.Tasks;

    /// <summary>
    /// User Preferences domain service contract
    /// </summary>
    public interface IUserPreferencesDomainService : IDomainService
    {
        /// <summary>
        /// Creates the new.
        /// </summary>
        /// <param name="preferences">The resource.</param>
        /// <returns></returns>
        Task<IUserPreferences> CreateNew(IUserPreferences preferences);

        /// <summary>
        /// Gets the resource by tenant.
        /// </summary>
        /// <returns></returns>
        Task<IUserPreferences> GetPreferences();

        /// <summary>
        /// Gets the specific user preferences.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="userId">The user id.</param>
        /// <returns></returns>
        Task<IUserPreferences> GetPreferences(string tenantId, string userId);

        /// <summary>
        /// Removes the by id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        Task RemoveById(string id);

        /// <summary>
        /// Update a resource
        /// </summary>
        /// <param name="id">The unique identifier.</param>
        /// <param name="preferences">The resource.</param>
        /// <returns></returns>
        Task<IUserPreferences> Update(string id, IUserPreferences preferences);
    }
}
