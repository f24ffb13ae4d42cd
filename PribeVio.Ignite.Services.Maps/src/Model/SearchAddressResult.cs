/*
 * Top-level search response: the array of matches plus summary metadata about the query.
 */
namespace PribeVio.Ignite.Services.Maps.Model
{
    public class SearchAddressResult
    {
        public SearchAddressResultDetails[] Results { get; set; }
        public SearchAddressSummary Summary { get; set; }
    }
}
