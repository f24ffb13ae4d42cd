namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using PribeVio.TESSALink.Model.Tags;
    using System.Threading.Tasks;

    /// <summary>
    /// Tag domain service contract
    /// </summary>
    public interface ITagDomainService : IDomainService
    {
        /// <summary>
        /// Clears the cache.
        /// </summary>
        void ClearCache();

        /// <summary>
        /// Creates the new.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <returns></returns>
        Task<ITag> CreateNew(ITag tag);

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <returns></returns>
        Task<ITag[]> GetAll(bool onlyOptIn = true);

        /// <summary>
        /// Gets the by id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        Task<ITag> GetById(string id);

        /// <summary>
        /// Gets the by ids.
        /// </summary>
        /// <param name="ids">The ids.</param>
        /// <returns></returns>
        Task<ITag[]> GetByIds(string[] ids);

        /// <summary>
        /// Gets the by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        Task<ITag[]> GetByName(string name);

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
        Task<ITag[]> Search(Ignite.Search.ISearchCriteria<Tag> searchCriteria, bool onlyOptIn = true);

        /// <summary>
        /// Updates the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="tag">The tag.</param>
        /// <returns></returns>
        Task<ITag> Update(string id, ITag tag);
    }
}
