/*
 * Declares a tenant-scoped keyword search filtered by entity type and a geographic box given by
 * its bottom-right and top-left coordinates.
 */
using System.Threading.Tasks;

namespace PribeVio.Ignite.FullTextSearch
{
    public interface IFullTextSearchRepository
    {
        /// <summary>
        /// The geospatial field defaults to "coordinates"; page size and page number are optional.
        /// </summary>
        Task<FullTextSearchResult> Search(string tenantId, string keyword, string entityType, GpsCoordinate bottomRight, GpsCoordinate topLeft, string geoSpactialField = "coordinates",
            int? pageSize = null, int? pageNumber = null);
    }
}
