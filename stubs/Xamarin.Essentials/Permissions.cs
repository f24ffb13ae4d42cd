// Stands in for Xamarin.Essentials.Permissions and PermissionStatus of the Xamarin.Essentials package.
using System.Linq;
using System.Threading.Tasks;
using AndroidPermission = Android.Content.PM.Permission;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4
    }

    /// <summary>
    /// Runtime permissions, each made of the Android permissions it needs. A permission is granted
    /// when the device has granted all of them; asking shows the system's request for those not yet
    /// granted, through the current activity.
    /// </summary>
    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            /// <summary>
            /// The Android permissions this permission is made of; none means nothing to ask for.
            /// </summary>
            public abstract string[] RequiredPermissions { get; }

            public virtual Task<PermissionStatus> CheckStatusAsync()
            {
                var granted = RequiredPermissions.All(x => Platform.AppContext.CheckSelfPermission(x) == AndroidPermission.Granted);
                return Task.FromResult(granted ? PermissionStatus.Granted : PermissionStatus.Denied);
            }

            public virtual async Task<PermissionStatus> RequestAsync()
            {
                if (await CheckStatusAsync() == PermissionStatus.Granted)
                    return PermissionStatus.Granted;

                var missing = RequiredPermissions.Where(x => Platform.AppContext.CheckSelfPermission(x) != AndroidPermission.Granted).ToArray();
                var results = await Platform.RequestPermissionsAsync(missing);
                return results != null && results.Length == missing.Length && results.All(x => x == AndroidPermission.Granted)
                    ? PermissionStatus.Granted
                    : PermissionStatus.Denied;
            }
        }

        public class LocationWhenInUse : BasePermission
        {
            public override string[] RequiredPermissions => new[]
            {
                "android.permission.ACCESS_COARSE_LOCATION",
                "android.permission.ACCESS_FINE_LOCATION"
            };
        }

        public class LocationAlways : BasePermission
        {
            // Android 10 (API 29) added a separate permission for location in the background.
            public override string[] RequiredPermissions => Android.OS.Build.VERSION.SdkInt >= 29
                ? new[] { "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION", "android.permission.ACCESS_BACKGROUND_LOCATION" }
                : new[] { "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION" };
        }

        public class Camera : BasePermission
        {
            public override string[] RequiredPermissions => new[] { "android.permission.CAMERA" };
        }

        /// <summary>
        /// Android has no permission for the photo library; picking a photo goes through the gallery app.
        /// </summary>
        public class Photos : BasePermission
        {
            public override string[] RequiredPermissions => new string[0];
        }

        public class StorageRead : BasePermission
        {
            public override string[] RequiredPermissions => new[] { "android.permission.READ_EXTERNAL_STORAGE" };
        }

        public class StorageWrite : BasePermission
        {
            public override string[] RequiredPermissions => new[] { "android.permission.WRITE_EXTERNAL_STORAGE" };
        }
    }
}
