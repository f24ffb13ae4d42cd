namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using PribeVio.Ignite.Search;
    using PribeVio.TESSALink.Model.UnknownAssets;
    using System.Threading.Tasks;

    /// <summary>
    /// UnknownAsset domain service
    /// </summary>
    public interface IUnknownAssetDomainService : IDomainService
    {
        /// <summary>
        /// Creates the new.
        /// </summary>
        /// <param name="unknownAsset">The unknown asset.</param>
        /// <returns></returns>
        Task<IUnknownAsset> CreateNew(IUnknownAsset unknownAsset);
        
        /// <summary>
        /// Gets all.
        /// </summary>
        /// <returns></returns>
        Task<IUnknownAsset[]> GetAll();

        /// <summary>
        /// Search.
        /// </summary>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <returns></returns>
        Task<IUnknownAsset[]> Search(ISearchCriteria<UnknownAsset> searchCriteria);
    }
}
