using PribeVio.Ignite.Services;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace PribeVio.Ignite.Mobile.Services
{
    //Ref: https://devblogs.microsoft.com/xamarin/getting-started-with-xamarin-essentials-geolocation/

    /// <summary>
    /// Service to retrieve Location.
    /// </summary>
    public class GeolocationService : IGeolocationService
    {             
        /// <summary>
        /// Check if Location Permission has been granted
        /// </summary>
        /// <returns>Return true if permission has been granted.</returns>
        public async Task<bool> CheckLocationPermission()
        {
            // Either grant counts as permission, so both statuses are read even if the first is
            // already granted.
            var statusLocationAlways = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
            var statusLocationWhenInUse = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            var hasLocationPermission = statusLocationAlways == PermissionStatus.Granted || statusLocationWhenInUse == PermissionStatus.Granted;

            return hasLocationPermission;
        }

        /// <summary>
        /// Get Current Location.
        /// </summary>
        /// <param name="geolocationAccuracy">Geolocation Accuracy Level</param>
        /// <returns>GpsCoordinate</returns>
        /// <exception cref="IgniteException">Vendor specific permission denied exception.</exception>
        /// <exception cref="IgniteException">Vendor specific feature not enabled exception.</exception>
        /// <exception cref="IgniteException">Vendor specific feature not supported exception.</exception>
        public async Task<GpsCoordinate> GetCurrent(IgniteGeolocationAccuracy geolocationAccuracy = IgniteGeolocationAccuracy.Medium)
        {
            try
            {
                var hasLocationPermission = await CheckLocationPermission();

                // With no permission this returns null rather than throwing, so callers must
                // handle a null coordinate as well as an IgniteException.
                if (!hasLocationPermission) return null;

                // Accuracy is translated to the Xamarin.Essentials enum before the request; an
                // unmapped value falls back to the platform default.
                var request = new GeolocationRequest() { DesiredAccuracy = ConvertToXamarinGeolocationAccuracy(geolocationAccuracy) };
                var location = await Geolocation.GetLocationAsync(request);

                // A position of exactly 0,0 is rejected as well as a null location, so a real fix
                // at latitude 0 and longitude 0 is never returned.
                if (location == null || (location.Latitude == 0 && location.Longitude == 0))
                { 
                    throw new IgniteException("Current Location not available.");
                }

                return new GpsCoordinate(location.Latitude, location.Longitude);
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                throw new IgniteException("Feature not supported on device.", fnsEx);
            }
            catch (FeatureNotEnabledException fneEx)
            {
                throw new IgniteException("Feature not enabled on device.", fneEx);
            }
            catch (PermissionException pEx)
            {
                throw new IgniteException("Feature permission denied on device.", pEx);
            }
            catch (System.Exception ex)
            {
                //Unable to get location
                throw ex;
            }
        }

        /// <summary>
        /// Get last known location.
        /// </summary>
        /// <returns>GpsCoordinate</returns>
        /// <exception cref="IgniteException">Vendor specific permission denied exception.</exception>
        /// <exception cref="IgniteException">Vendor specific feature not enabled exception.</exception>
        /// <exception cref="IgniteException">Vendor specific feature not supported exception.</exception>
        public async Task<GpsCoordinate> GetLastKnown()
        {
            try
            {
                var hasLocationPermission = await CheckLocationPermission();

                if (!hasLocationPermission) return null;

                // Unlike GetCurrent, this takes no accuracy and returns whatever position the
                // platform cached, which may be stale.
                var location = await Geolocation.GetLastKnownLocationAsync();

                // Same null and 0,0 rule as GetCurrent, reported with its own message.
                if (location == null || (location.Latitude == 0 && location.Longitude == 0))
                {
                    throw new IgniteException("Last Know Location not available.");
                }

                return new GpsCoordinate(location.Latitude, location.Longitude);
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                throw new IgniteException("Feature not supported on device.", fnsEx);
            }
            catch (FeatureNotEnabledException fneEx)
            {
                throw new IgniteException("Feature not enabled on device.", fneEx);
            }
            catch (PermissionException pEx)
            {
                throw new IgniteException("Feature permission denied on device.", pEx);
            }
            catch (System.Exception ex)
            {
                //Unable to get location
                throw ex;
            }
        }

        /// <summary>
        /// Request Location Permission.
        /// </summary>
        /// <returns>Return true if permission granted.</returns>
        public async Task<bool> RequestLocationPermission()
        {
            //Note: This call should be made on the main UI thread
            var status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

            // Only the when-in-use permission is requested here, while CheckLocationPermission
            // also accepts the always permission.
            return status == PermissionStatus.Granted;
        }

        private GeolocationAccuracy ConvertToXamarinGeolocationAccuracy(IgniteGeolocationAccuracy geolocationAccuracy)
        {
            switch (geolocationAccuracy)
            {
                case IgniteGeolocationAccuracy.Lowest:
                    return GeolocationAccuracy.Lowest;
                case IgniteGeolocationAccuracy.Low:
                    return GeolocationAccuracy.Low;
                case IgniteGeolocationAccuracy.Medium:
                    return GeolocationAccuracy.Medium;
                case IgniteGeolocationAccuracy.High:
                    return GeolocationAccuracy.High;
                // Best maps to High, so asking for Best gives the same request as High.
                case IgniteGeolocationAccuracy.Best:
                    return GeolocationAccuracy.High;
                // Default and any value outside the enum both map to the platform default
                // accuracy.
                case IgniteGeolocationAccuracy.Default:
                default:
                    return GeolocationAccuracy.Default;
            }
        }
    }
}
