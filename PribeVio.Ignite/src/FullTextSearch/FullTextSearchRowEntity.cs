/*
 * Display form of a search row: title, detail lines, optional coordinates and a type label.
 */
namespace PribeVio.Ignite.FullTextSearch
{
    public class FullTextSearchRowEntity
    {
        public GpsCoordinate Coordinates { get; set; }
        public string[] Details { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
    }
}
