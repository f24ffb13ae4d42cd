/*
 * Reads the app name, package, version and build from Xamarin.Essentials AppInfo, and the OS
 * description from Build.VERSION.
 */
using Android.OS;
using PribeVio.Ignite.Services;
using Xamarin.Essentials;

namespace PribeVio.Ignite.Mobile.Android.Services
{
    public class ApplicationInformationService : IApplicationInformationService
    {
        public string ApplicationBuildNumber => AppInfo.BuildString;

        public string ApplicationVersion => AppInfo.VersionString;

        public string Name => AppInfo.Name;

        /// <summary>
        /// Gives, for example, Android 11 - API 30.
        /// </summary>
        public string OperatingSystem => $"Android {Build.VERSION.Release} - API {Build.VERSION.Sdk}";

        public string PackageName => AppInfo.PackageName;
    }
}
