/*
 * Reports the Android release and API level, plus the app version and build strings, for the
 * shared application information interface.
 */
using Android.OS;
using PribeVio.TESSALink.ViewModels;
using Xamarin.Essentials;

namespace PribeVio.TESSALink.Mobile.Droid
{
    public class ApplicationInformation : IApplicationInformation
    {
        public string OperatingSystemVersion => $"Android {Android.OS.Build.VERSION.Release} - API {Android.OS.Build.VERSION.Sdk}";

        public string Version => AppInfo.VersionString;

        public string Build => AppInfo.BuildString;
    }
}
