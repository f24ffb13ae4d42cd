namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using PribeVio.TESSALink.Model.Manufacturers;
    using System.Threading.Tasks;

    /// <summary>
    /// Manufacturer domain service contract
    /// </summary>
    public interface IManufacturerDomainService : IDomainService
    {
        /// <summary>
        /// Clears the cache.
        /// </summary>
        void ClearCache();

        /// <summary>
        /// Creates the new.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <returns></returns>
        Task<IManufacturer> CreateNew(IManufacturer category);

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <returns></returns>
        Task<IManufacturer[]> GetAll(bool onlyOptIn = true);

        /// <summary>
        /// Gets the by id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        Task<IManufacturer> GetById(string id);

        /// <summary>
        /// Gets the by ids.
        /// </summary>
        /// <param name="ids">The ids.</param>
        /// <returns></returns>
        Task<IManufacturer[]> GetByIds(string[] ids);

        /// <summary>
        /// Gets the by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        Task<IManufacturer[]> GetByName(string name);

        /// <summary>
        /// Removes the by id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        Task RemoveById(string id);

        /// <summary>
        /// Search.
        /// </summary>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <returns></returns>
        Task<IManufacturer[]> Search(Ignite.Search.ISearchCriteria<Manufacturer> searchCriteria, bool onlyOptIn = true);

        /// <summary>
        /// Updates the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="category">The category.</param>
        /// <returns></returns>
        Task<IManufacturer> Update(string id, IManufacturer category);
    }
}
