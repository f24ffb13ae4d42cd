// Stands in for Xamarin.Essentials.Permissions and PermissionStatus of the Xamarin.Essentials package.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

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
    /// Runtime permissions. A permission the app has not asked for reads as Denied, as on Android.
    /// Asking shows the user the request: the user grants it unless the permission is named in
    /// XAMARIN_ESSENTIALS_DENIED_PERMISSIONS. A grant is remembered across app runs in the app
    /// data folder, as the phone remembers it.
    /// </summary>
    public static partial class Permissions
    {
        private static readonly object _lock = new object();

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            /// <summary>
            /// The name the device knows the permission by.
            /// </summary>
            protected virtual string Name => GetType().Name;

            public virtual Task<PermissionStatus> CheckStatusAsync()
            {
                return Task.FromResult(IsGranted(Name) ? PermissionStatus.Granted : PermissionStatus.Denied);
            }

            public virtual Task<PermissionStatus> RequestAsync()
            {
                if (IsGranted(Name))
                    return Task.FromResult(PermissionStatus.Granted);
                if (IsRefusedByUser(Name))
                    return Task.FromResult(PermissionStatus.Denied);
                Grant(Name);
                return Task.FromResult(PermissionStatus.Granted);
            }
        }

        public class LocationWhenInUse : BasePermission { }

        public class LocationAlways : BasePermission { }

        public class Camera : BasePermission { }

        public class Photos : BasePermission { }

        public class StorageRead : BasePermission { }

        public class StorageWrite : BasePermission { }

        private static string StorePath => Path.Combine(FileSystem.AppDataDirectory, "permissions.json");

        private static bool IsRefusedByUser(string name)
        {
            var denied = DeviceSettings.Get(DeviceSettings.DeniedPermissionsVariable);
            if (denied == null)
                return false;
            return denied.Split(',').Select(x => x.Trim()).Any(x => x == "*" || string.Equals(x, name, StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsGranted(string name)
        {
            lock (_lock)
            {
                // A permission refused in the device settings is revoked even if it was granted earlier.
                return !IsRefusedByUser(name) && LoadGranted().Contains(name);
            }
        }

        private static void Grant(string name)
        {
            lock (_lock)
            {
                var granted = LoadGranted();
                if (granted.Add(name))
                    File.WriteAllText(StorePath, JsonConvert.SerializeObject(granted.OrderBy(x => x)));
            }
        }

        private static HashSet<string> LoadGranted()
        {
            var path = StorePath;
            if (!File.Exists(path))
                return new HashSet<string>();
            return new HashSet<string>(JsonConvert.DeserializeObject<string[]>(File.ReadAllText(path)) ?? new string[0]);
        }
    }
}
