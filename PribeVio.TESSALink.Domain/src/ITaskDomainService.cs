namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using PribeVio.TESSALink.Model.Tasks;
    using System.Threading.Tasks;

    /// <summary>
    /// Task domain service contract
    /// </summary>
    public interface ITaskDomainService : IDomainService
    {
        /// <summary>
        /// Get all tasks.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <returns></returns>
        Task<AssetTask[]> GetAllTasks(string tenantId);

        /// <summary>
        /// Gets the tasks by asset list.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="assetListId">The list id.</param>
        /// <returns></returns>
        Task<AssetTask[]> GetTasksByAssetList(string tenantId, string assetListId = null);

        /// <summary>
        /// Get tasks by asset owner.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="ownerId">The owner id.</param>
        /// <param name="locationId">The location id.</param>
        /// <returns></returns>
        Task<AssetTask[]> GetTasksByOwner(string tenantId, string ownerId = null, string locationId = null);
    }
}
