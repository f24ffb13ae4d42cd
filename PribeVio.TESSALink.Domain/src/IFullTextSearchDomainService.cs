using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.FullTextSearch;

namespace PribeVio.TESSALink.Domain {
    public interface IFullTextSearchDomainService {
        /// <summary>
        /// Free-text search on entities.
        /// </summary>
        /// <param name="keyword">Free text to search for. Word by word</param>
        /// <param name="entityType">Type of the Entity to search. Same as FullTextSearchIndexName</param>
        /// <param name="pageSize">Default value: 50. Number of entities to get per batch</param>
        /// <param name="pageNumber">Default value: 1. Page number to load. Find by Batch</param>
        Task<FullTextSearchResult> Search(string tenantId, string keyword, string entityType, int? pageSize = null, int? pageNumber = null);

        /// <summary>
        /// Free-text search on entities and their attributes with results filtered by a bounding box that is defined by 
        /// coordinates for the bottom-right and top-left corners of a map for georeferenced entities.
        /// </summary>
        /// <param name="keyword">Free text to search for. Word by word</param>
        /// <param name="entityType">Type of the Entity to search. Same as FullTextSearchIndexName</param>
        /// <param name="pageSize">Default value: 50. Number of entities to get per batch</param>
        /// <param name="pageNumber">Default value: 1. Page number to load. Find by Batch</param>
        Task<FullTextSearchResult> Search(string tenantId, string keyword, string entityType, GpsCoordinate bottomRight, GpsCoordinate topLeft, string geoSpatialField, int? pageSize = null, int? pageNumber = null);
    }
}
