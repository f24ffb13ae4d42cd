// Stands in for Android launching the app: prepares the main thread's looper, creates the app's launcher activity
// (the [Activity(MainLauncher = true)] class of the app assembly), takes it through OnCreate, OnStart and OnResume
// as the framework does, and runs the main looper until the app's last activity finishes. The app shows itself on
// this console (see the Xamarin.Forms.Platform.Android stand-in): type "help" for the commands.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;

namespace TESSALink.Host
{
    public static class Program
    {
        private const string DefaultApp = "PribeVio.TESSALink.Mobile.Droid";

        /// <summary>Usage: TESSALink.Host [app assembly name] (default: the TESSALink Android app).</summary>
        public static int Main(string[] args)
        {
            var appAssembly = Assembly.Load(args.Length > 0 ? args[0] : DefaultApp);
            var launcher = appAssembly.GetTypes().FirstOrDefault(t =>
                typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (launcher == null)
            {
                Console.Error.WriteLine($"{appAssembly.GetName().Name} has no launcher activity ([Activity(MainLauncher = true)]).");
                return 1;
            }

            Looper.PrepareMainLooper();
            var activity = (Activity)Activator.CreateInstance(launcher);
            activity.Intent = new Intent(Intent.ActionMain);
            var instrumentation = new Instrumentation();
            instrumentation.CallActivityOnCreate(activity, null);
            instrumentation.CallActivityOnStart(activity);
            instrumentation.CallActivityOnResume(activity);
            Looper.Loop();
            return 0;
        }
    }
}
