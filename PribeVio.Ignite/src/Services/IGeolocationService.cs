/*
 * Declares checking and requesting location permission and reading the current or last known GPS
 * coordinate; GetCurrent defaults to medium accuracy.
 */
using System.Threading.Tasks;

namespace PribeVio.Ignite.Services
{
    public interface IGeolocationService
    {
        Task<bool> CheckLocationPermission();

        Task<GpsCoordinate> GetCurrent(IgniteGeolocationAccuracy geolocationAccuracy = IgniteGeolocationAccuracy.Medium);

        Task<GpsCoordinate> GetLastKnown();

        Task<bool> RequestLocationPermission();
    }
}
