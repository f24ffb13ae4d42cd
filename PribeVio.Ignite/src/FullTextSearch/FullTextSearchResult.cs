/*
 * Pairs one search's metrics with the array of rows it returned.
 */
namespace PribeVio.Ignite.FullTextSearch
{
    public class FullTextSearchResult
    {
        public FullTextSearchMetrics Metrics { get; set; }
        public FullTextSearchResultRow[] ResultRows { get; set; }
    }
}
