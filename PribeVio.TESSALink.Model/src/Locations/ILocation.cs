/*
 * Describes a location record with optional coordinates and sort order, exposing its parent both
 * as an id-and-name object and as a bare id.
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.Locations
{
    public interface ILocation : IAggregateRoot
    {
        double? Latitude { get; }
        double? Longitude { get; }
        string Name { get; }
        string Notes { get; }
        int? Order { get; }
        IdNameValueObject ParentLocation { get; }
        string ParentLocationId { get; }

    }
}
