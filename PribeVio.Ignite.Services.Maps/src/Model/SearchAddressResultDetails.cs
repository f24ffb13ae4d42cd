/*
 * One match in a search response, combining its address, point position, bounding box and
 * viewport, geometry link, identifiers, type labels and relevance score.
 */
using System;

namespace PribeVio.Ignite.Services.Maps.Model
{
  public  class SearchAddressResultDetails
    {
        public Address Address { get; set; }
        public BoundingBox BoundingBox { get; set; }
        public DataSources DataSources { get; set; }
        public string EntityType { get; set; }
        public string Id { get; set; }
        public Position Position { get; set; }
        public double Score { get; set; }
        public string Type { get; set; }
        public BoundingBox Viewport { get; set; }
    }
}
