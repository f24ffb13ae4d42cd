using PribeVio.Ignite;
using PribeVio.Ignite.FullTextSearch;
using System;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// Encapsulates full-text search request functionality.
    /// </summary>
    public class FullTextSearchDomainService : IFullTextSearchDomainService
    {
        /// <summary>
        /// Holds a reference to the FullTextSearchRepository instance that will be passed in the constructor.
        /// </summary>
        private readonly IFullTextSearchRepository _fullTextSearchRepository;

        /// <summary>
        /// Initializes and instance of FullTextSearchDomainService. Takes parameters for the FullTextSearchRepository instance.
        /// to use.
        /// </summary>
        /// <param name="fullTextSearchRepository">A FullTextSearchRepository instance.</param>
        public FullTextSearchDomainService(IFullTextSearchRepository fullTextSearchRepository)
        {
            // A missing repository is rejected at construction, so the Search methods never see a
            // null repository.
            _fullTextSearchRepository = fullTextSearchRepository ?? throw new TESSALinkException(nameof(fullTextSearchRepository));
        }

        /// <summary>
        /// Asynchronously performs a full-text search on a specified model based on the input keyword.
        /// Because the geo-spatial parameters are not provided, this performs a search where the
        /// geo-spatial field in this model is null or empty.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="keyword">The string to search for.</param>
        /// <param name="entityType">The model name.</param>
        /// <param name="pageSize">The number of results per page.</param>
        /// <param name="pageNumber">The results page number (1-based).</param>
        /// <returns>A list of full-text search result items and paging information.</returns>
        public async Task<FullTextSearchResult> Search(string tenantId, string keyword, string entityType, int? pageSize = null, int? pageNumber = null)
        {
            // Passing null corners and an empty field name asks the repository for the non-geo
            // search; per this class's documentation, that limits results to records whose
            // geo-spatial field is null or empty.
            return await _fullTextSearchRepository.Search(tenantId, keyword, entityType, null, null, string.Empty, pageSize, pageNumber);
        }

        /// <summary>
        /// Asynchronously performs a full-text search on a specified model based on the input keyword.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="keyword">The string to search for.</param>
        /// <param name="entityType">The model name.</param>
        /// <param name="bottomRight">The bottom right GPS coordinate of a defined rectangle.</param>
        /// <param name="topLeft">The top left GPS coordinate of a defined rectangle.</param>
        /// <param name="geoSpatialField">The geo-spatial field name to filter by. For example: viewPoint.gpsCoordinate</param>
        /// <param name="pageSize">The number of results per page.</param>
        /// <param name="pageNumber">The results page number (1-based).</param>
        /// <returns>A list of full-text search result items and paging information.</returns>
        public async Task<FullTextSearchResult> Search(string tenantId, string keyword, string entityType, GpsCoordinate bottomRight, GpsCoordinate topLeft, string geoSpatialField, int? pageSize = null, int? pageNumber = null)
        {
            // Both corners and the field name are passed through unchanged; the repository applies
            // the rectangle as the map-area filter.
            return await _fullTextSearchRepository.Search(tenantId, keyword, entityType, bottomRight, topLeft, geoSpatialField, pageSize, pageNumber);
        }
    }
}
