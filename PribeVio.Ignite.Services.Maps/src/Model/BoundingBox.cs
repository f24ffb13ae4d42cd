/*
 * Rectangle given by two corner positions, used for both match bounds and viewport.
 */
namespace PribeVio.Ignite.Services.Maps.Model
{
   public  class BoundingBox
    {
        public Position BtmRightPoint { get; set; }
        public Position TopLeftPoint { get; set; }
    }
}
