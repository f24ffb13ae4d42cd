/*
 * Metadata about an executed search: the query echoed back, its type and time, fuzzy level, and
 * paging counts for offset, returned and total results.
 */
namespace PribeVio.Ignite.Services.Maps.Model
{
   public  class SearchAddressSummary
    {

        public int FuzzyLevel { get; set; }
        public int NumResults { get; set; }
        public int Offset { get; set; }
        public string Query { get; set; }
        public int QueryTime { get; set; }
        public string QueryType { get; set; }
        public int TotalResults { get; set; }
    }
}
