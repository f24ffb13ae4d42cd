/*
 * Location used during import, which can also hold its parent location as an object.
 */
using PribeVio.TESSALink.Model.Locations;

namespace PribeVio.TESSALink.Domain.Import.Locations
{
    public class LocationImport : Location
    {
        public LocationImport() { }

        public LocationImport ParentLocationObject { get; set; }
    }
}
