/*
 * Latitude and longitude pair, as doubles, used for match points and box corners.
 */
namespace PribeVio.Ignite.Services.Maps.Model
{
   public class Position
    {
        public double Lat { get; set; }
        public double Lon { get; set; }
    }
}
