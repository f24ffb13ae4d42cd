// Stands in for Android launching the app: prepares the main thread's looper, creates the app's launcher activity
// (the [Activity(MainLauncher = true)] class of the app assembly), takes it through OnCreate, OnStart and OnResume
// as the framework does, and runs the main looper until the app's last activity finishes. The app shows itself on
// this console (see the Xamarin.Forms.Platform.Android stand-in): type "help" for the commands. What the app logs
// (System.Diagnostics.Trace, as logcat holds it on a device) goes to the file named by ANDROID_LOGCAT ("-" for the
// error stream), by default logcat.txt beside this program.
using System;
using Trace = System.Diagnostics.Trace;
using TextWriterTraceListener = System.Diagnostics.TextWriterTraceListener;
using TraceOptions = System.Diagnostics.TraceOptions;
using System.IO;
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

            StartLogcat();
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

        private static void StartLogcat()
        {
            var target = System.Environment.GetEnvironmentVariable("ANDROID_LOGCAT");
            if (string.IsNullOrEmpty(target))
                target = Path.Combine(AppContext.BaseDirectory, "logcat.txt");
            var writer = target == "-" ? Console.Error : new StreamWriter(target, append: true);
            Trace.Listeners.Add(new TextWriterTraceListener(writer) { TraceOutputOptions = TraceOptions.DateTime });
            Trace.AutoFlush = true;
        }
    }
}
