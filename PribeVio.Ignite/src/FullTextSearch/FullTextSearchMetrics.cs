/*
 * Holds a full-text search's elapsed time (also exposed in seconds) and its count and hit totals.
 */
using System;

namespace PribeVio.Ignite.FullTextSearch
{
    public class FullTextSearchMetrics
    {
        public TimeSpan Took { get; set; }
        public double TookSeconds => Took.TotalSeconds;
        public long TotalCount { get; set; }
        public long TotalHits { get; set; }
    }
}
