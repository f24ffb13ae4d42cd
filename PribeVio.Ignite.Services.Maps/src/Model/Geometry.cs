/*
 * Identifier of a geometry linked from a match's data sources.
 */
namespace PribeVio.Ignite.Services.Maps.Model
{
   public class Geometry
    {
        public string Id { get; set; }
    }
}
