/*
 * Carries the geometry reference attached to a search match.
 */
namespace PribeVio.Ignite.Services.Maps.Model
{
    public  class DataSources
    {
        public Geometry Geometry { get; set; }
    }
}
