// Stands in for Xamarin.Essentials.AppInfo of the Xamarin.Essentials package.
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The installed app's identity. On the phone it comes from the package manifest; here from
    /// the program that runs the app (its entry assembly).
    /// </summary>
    public static class AppInfo
    {
        private static Assembly App => Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly;

        public static string PackageName => App.GetName().Name;

        public static string Name
            => App.GetCustomAttribute<AssemblyProductAttribute>()?.Product
               ?? App.GetCustomAttribute<AssemblyTitleAttribute>()?.Title
               ?? PackageName;

        /// <summary>
        /// The version shown to users: the informational version without build metadata, as
        /// Android's versionName.
        /// </summary>
        public static string VersionString
        {
            get
            {
                var informational = App.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                if (!string.IsNullOrEmpty(informational))
                    return informational.Split('+').First();
                var version = App.GetName().Version;
                return version == null ? "1.0.0" : version.ToString(3);
            }
        }

        /// <summary>
        /// The build number, as Android's versionCode: the revision of the assembly version.
        /// </summary>
        public static string BuildString
        {
            get
            {
                var version = App.GetName().Version;
                return version == null ? "1" : System.Math.Max(version.Revision, 0).ToString();
            }
        }
    }
}
