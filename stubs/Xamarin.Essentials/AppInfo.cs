// Stands in for Xamarin.Essentials.AppInfo of the Xamarin.Essentials package.
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The installed app's identity, from its package: the package name the device knows, and the
    /// label, versionName and versionCode of the AndroidManifest.xml installed beside the app,
    /// else the app program's own product name and assembly version.
    /// </summary>
    public static class AppInfo
    {
        private static readonly XNamespace AndroidNamespace = "http://schemas.android.com/apk/res/android";

        public static string PackageName => Platform.AppContext.PackageName;

        public static string Name
            => (string)Manifest?.Element("application")?.Attribute(AndroidNamespace + "label")
               ?? App.GetCustomAttribute<AssemblyProductAttribute>()?.Product
               ?? App.GetName().Name;

        public static string VersionString
            => (string)Manifest?.Attribute(AndroidNamespace + "versionName")
               ?? App.GetName().Version?.ToString(3)
               ?? "1.0.0";

        public static string BuildString
            => (string)Manifest?.Attribute(AndroidNamespace + "versionCode")
               ?? Math.Max(App.GetName().Version?.Revision ?? 0, 0).ToString();

        private static Assembly App => Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly;

        private static XElement Manifest
        {
            get
            {
                var path = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
                return File.Exists(path) ? XDocument.Load(path).Root : null;
            }
        }
    }
}
