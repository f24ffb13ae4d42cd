// Stands in for Plugin.Permissions.CrossPermissions and PermissionsImplementation of the Plugin.Permissions package.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using Essentials = Xamarin.Essentials;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current => PermissionsImplementation.Current;
    }

    /// <summary>
    /// The plugin asks the device through Xamarin.Essentials, so both see the same grants. Storage
    /// covers reading and writing; it is granted only when both are.
    /// </summary>
    public class PermissionsImplementation : IPermissions
    {
        private static readonly Lazy<PermissionsImplementation> _current = new Lazy<PermissionsImplementation>(() => new PermissionsImplementation());

        public static PermissionsImplementation Current => _current.Value;

        /// <summary>
        /// The activity hands its permission results here; they answer the pending requests.
        /// </summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public async Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            switch (permission)
            {
                case Permission.Camera:
                    return Map(await Essentials.Permissions.CheckStatusAsync<Essentials.Permissions.Camera>());
                case Permission.Storage:
                    var read = await Essentials.Permissions.CheckStatusAsync<Essentials.Permissions.StorageRead>();
                    var write = await Essentials.Permissions.CheckStatusAsync<Essentials.Permissions.StorageWrite>();
                    return Map(read != Essentials.PermissionStatus.Granted ? read : write);
                default:
                    return PermissionStatus.Unknown;
            }
        }

        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                if (results.ContainsKey(permission))
                    continue;

                switch (permission)
                {
                    case Permission.Camera:
                        results[permission] = Map(await Essentials.Permissions.RequestAsync<Essentials.Permissions.Camera>());
                        break;
                    case Permission.Storage:
                        var read = await Essentials.Permissions.RequestAsync<Essentials.Permissions.StorageRead>();
                        var write = await Essentials.Permissions.RequestAsync<Essentials.Permissions.StorageWrite>();
                        results[permission] = Map(read != Essentials.PermissionStatus.Granted ? read : write);
                        break;
                    default:
                        results[permission] = PermissionStatus.Unknown;
                        break;
                }
            }
            return results;
        }

        private static PermissionStatus Map(Essentials.PermissionStatus status)
        {
            switch (status)
            {
                case Essentials.PermissionStatus.Granted:
                    return PermissionStatus.Granted;
                case Essentials.PermissionStatus.Denied:
                    return PermissionStatus.Denied;
                case Essentials.PermissionStatus.Disabled:
                    return PermissionStatus.Disabled;
                case Essentials.PermissionStatus.Restricted:
                    return PermissionStatus.Restricted;
                default:
                    return PermissionStatus.Unknown;
            }
        }
    }
}
