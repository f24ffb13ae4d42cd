// Stands in for the Android.App bindings of Mono.Android: the application and its context, activities and
// their lifecycle as the framework drives it (Instrumentation), pending intents and the manifest attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using ConsoleDevice;

namespace Android.App
{
    public interface IActivityLifecycleCallbacks
    {
        void OnActivityCreated(Activity activity, Bundle savedInstanceState);
        void OnActivityStarted(Activity activity);
        void OnActivityResumed(Activity activity);
        void OnActivityPaused(Activity activity);
        void OnActivityStopped(Activity activity);
        void OnActivitySaveInstanceState(Activity activity, Bundle outState);
        void OnActivityDestroyed(Activity activity);
    }

    /// <summary>The app's Application object; its context is the one context shared by the whole app.</summary>
    public class Application : ContextWrapper
    {
        private static Application _instance;
        private readonly List<IActivityLifecycleCallbacks> _callbacks = new List<IActivityLifecycleCallbacks>();

        protected Application() : base(DeviceContext.Instance)
        {
        }

        internal static Application Instance => _instance ??= new Application();

        /// <summary>The application context.</summary>
        public static Context Context => Instance;

        public override Context ApplicationContext => this;

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (_callbacks) _callbacks.Add(callback);
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (_callbacks) _callbacks.Remove(callback);
        }

        internal void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            IActivityLifecycleCallbacks[] callbacks;
            lock (_callbacks) callbacks = _callbacks.ToArray();
            foreach (var callback in callbacks) call(callback);
        }
    }

    public class SuperNotCalledException : Android.Util.AndroidRuntimeException
    {
        public SuperNotCalledException(string message) : base(message) { }
    }

    public class Activity : ContextWrapper
    {
        private bool _superCalled;
        private Window _window;

        public Activity() : base(Application.Instance)
        {
        }

        public Application Application => Application.Instance;

        public Intent Intent { get; set; } = new Intent(Intent.ActionMain);

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed { get; private set; }

        internal bool IsResumed { get; private set; }

        /// <summary>The theme resource applied with SetTheme (0 until one is set).</summary>
        public int ThemeResId { get; private set; }

        public Window Window => _window ??= new Window(this);

        public View CurrentFocus => Window.CurrentFocus;

        public void SetTheme(int resid)
        {
            ThemeResId = resid;
        }

        /// <summary>Finishes this activity and the activities below it in the task: the whole app here.</summary>
        public void FinishAffinity() => ActivityThread.FinishAll();

        public void Finish() => ActivityThread.Finish(this);

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        /// <summary>
        /// Asks the user, with one system dialog per permission not yet granted, and reports the answers through
        /// OnRequestPermissionsResult on the main thread.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            PermissionStore.Request(this, permissions, requestCode);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            _superCalled = true;
            Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        }

        protected virtual void OnStart()
        {
            _superCalled = true;
            Application.Dispatch(c => c.OnActivityStarted(this));
        }

        protected virtual void OnResume()
        {
            _superCalled = true;
            Application.Dispatch(c => c.OnActivityResumed(this));
        }

        protected virtual void OnPause()
        {
            _superCalled = true;
            Application.Dispatch(c => c.OnActivityPaused(this));
        }

        protected virtual void OnStop()
        {
            _superCalled = true;
            Application.Dispatch(c => c.OnActivityStopped(this));
        }

        protected virtual void OnDestroy()
        {
            _superCalled = true;
            Application.Dispatch(c => c.OnActivityDestroyed(this));
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        internal void PerformCreate(Bundle state) => Perform(nameof(OnCreate), () => OnCreate(state), () => ActivityThread.Add(this));

        internal void PerformStart() => Perform(nameof(OnStart), OnStart, null);

        internal void PerformResume() => Perform(nameof(OnResume), OnResume, () => IsResumed = true);

        internal void PerformPause() => Perform(nameof(OnPause), OnPause, () => IsResumed = false);

        internal void PerformStop() => Perform(nameof(OnStop), OnStop, null);

        internal void PerformDestroy() => Perform(nameof(OnDestroy), OnDestroy, () => IsDestroyed = true);

        internal void PerformNewIntent(Intent intent)
        {
            Intent = intent;
            OnNewIntent(intent);
        }

        internal void MarkFinishing() => IsFinishing = true;

        private void Perform(string name, Action call, Action before)
        {
            before?.Invoke();
            _superCalled = false;
            call();
            if (!_superCalled)
            {
                throw new SuperNotCalledException($"Activity {GetType().FullName} did not call through to base.{name}()");
            }
        }
    }

    /// <summary>Drives an activity's lifecycle, as the framework does (the console host uses it to start the app).</summary>
    public class Instrumentation : Java.Lang.Object
    {
        public virtual void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.PerformCreate(icicle);

        public virtual void CallActivityOnStart(Activity activity) => activity.PerformStart();

        public virtual void CallActivityOnResume(Activity activity) => activity.PerformResume();

        public virtual void CallActivityOnPause(Activity activity) => activity.PerformPause();

        public virtual void CallActivityOnStop(Activity activity) => activity.PerformStop();

        public virtual void CallActivityOnDestroy(Activity activity) => activity.PerformDestroy();

        public virtual void CallActivityOnNewIntent(Activity activity, Intent intent) => activity.PerformNewIntent(intent);
    }

    /// <summary>The app's running activities; the main looper stops when the last one is destroyed.</summary>
    internal static class ActivityThread
    {
        private static readonly List<Activity> Activities = new List<Activity>();
        private static readonly Instrumentation Instrumentation = new Instrumentation();

        public static void Add(Activity activity)
        {
            lock (Activities) if (!Activities.Contains(activity)) Activities.Add(activity);
        }

        public static Activity Top
        {
            get { lock (Activities) return Activities.LastOrDefault(a => !a.IsFinishing); }
        }

        public static void Finish(Activity activity)
        {
            if (activity.IsFinishing) return;
            activity.MarkFinishing();
            Post(() => Destroy(activity));
        }

        public static void FinishAll()
        {
            Activity[] all;
            lock (Activities) all = Activities.ToArray();
            foreach (var activity in all.Reverse()) Finish(activity);
        }

        /// <summary>Hands an intent to a running activity of the app on the main thread (SingleTask/SingleTop delivery).</summary>
        public static void DeliverNewIntent(Activity activity, Intent intent)
        {
            Post(() => Instrumentation.CallActivityOnNewIntent(activity, intent));
        }

        private static void Destroy(Activity activity)
        {
            if (activity.IsResumed) Instrumentation.CallActivityOnPause(activity);
            Instrumentation.CallActivityOnStop(activity);
            Instrumentation.CallActivityOnDestroy(activity);
            bool last;
            lock (Activities)
            {
                Activities.Remove(activity);
                last = Activities.Count == 0;
            }
            if (last) Looper.MainLooper?.Quit();
        }

        public static void Post(Action action)
        {
            var looper = Looper.MainLooper ?? throw new Java.Lang.RuntimeException("The main looper is not prepared.");
            new Handler(looper).Post(action);
        }
    }

    /// <summary>
    /// The runtime permissions the user granted to the app. ANDROID_GRANTED_PERMISSIONS (comma separated, or "*")
    /// grants permissions up front, as an install with pre-granted permissions does.
    /// </summary>
    internal static class PermissionStore
    {
        private static readonly HashSet<string> Granted = new HashSet<string>(StringComparer.Ordinal);
        private static readonly bool GrantAll;

        static PermissionStore()
        {
            var preset = System.Environment.GetEnvironmentVariable("ANDROID_GRANTED_PERMISSIONS") ?? string.Empty;
            foreach (var name in preset.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (name == "*") GrantAll = true;
                else Granted.Add(name);
            }
        }

        public static Permission Check(string permission)
        {
            lock (Granted) return GrantAll || Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
        }

        public static void Request(Activity activity, string[] permissions, int requestCode)
        {
            var results = permissions.Select(Check).ToArray();
            AskNext(activity, permissions, results, requestCode, 0);
        }

        private static void AskNext(Activity activity, string[] permissions, Permission[] results, int requestCode, int index)
        {
            while (index < permissions.Length && results[index] == Permission.Granted) index++;
            if (index >= permissions.Length)
            {
                ActivityThread.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
                return;
            }
            var name = permissions[index];
            var label = activity.PackageName;
            DeviceScreen.Show(new SystemDialog(
                "Permission",
                $"Allow {label} to use {name.Replace("android.permission.", string.Empty)}?",
                new[] { "Allow", "Deny" },
                answer =>
                {
                    if (answer == 0)
                    {
                        lock (Granted) Granted.Add(name);
                        results[index] = Permission.Granted;
                    }
                    AskNext(activity, permissions, results, requestCode, index + 1);
                }));
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        NoCreate = 0x20000000,
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x08000000,
        Immutable = 0x04000000,
        Mutable = 0x02000000,
    }

    /// <summary>An intent the system sends later on the app's behalf: a broadcast or the start of an activity.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Context context, Intent intent, bool broadcast)
        {
            Context = context;
            Intent = intent;
            IsBroadcast = broadcast;
        }

        internal Context Context { get; }

        internal Intent Intent { get; }

        internal bool IsBroadcast { get; }

        /// <summary>
        /// requestCode and flags are ignored and each call returns a new object. On Android,
        /// NoCreate returns null when no matching PendingIntent exists, and UpdateCurrent or
        /// CancelCurrent act on an existing one with the same request code and intent.
        /// </summary>
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent(context, intent, true);

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent(context, intent, false);

        /// <summary>Sends the intent with the extras of fillIn added: as a broadcast, or to the running activity it names.</summary>
        public void Send(Context context, int code, Intent fillIn)
        {
            var intent = new Intent(Intent);
            if (fillIn != null)
            {
                if (intent.Action == null) intent.SetAction(fillIn.Action);
                intent = Merge(intent, fillIn);
            }
            if (IsBroadcast)
            {
                Context.SendBroadcast(intent);
                return;
            }
            // On Android an activity PendingIntent starts the activity; this stub only delivers
            // the intent as a new intent to a running activity and does nothing when none is
            // running.
            var target = (Context as Activity) ?? ActivityThread.Top;
            if (target != null) ActivityThread.DeliverNewIntent(target, intent);
        }

        private static Intent Merge(Intent intent, Intent fillIn) => fillIn.MergeInto(intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPathPrefix { get; set; }
    }

    /// <summary>
    /// The context of the installed app on the console device: its package (from AndroidManifest.xml beside the
    /// app, else the launcher assembly's name in lower case), assets, resources and system services.
    /// </summary>
    internal sealed class DeviceContext : Context
    {
        public static readonly DeviceContext Instance = new DeviceContext();

        private readonly object _gate = new object();
        private readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> _receivers = new List<(BroadcastReceiver, IntentFilter)>();
        private AssetManager _assets;
        private Resources _resources;
        private Android.Views.InputMethods.InputMethodManager _inputMethodManager;
        private Android.Hardware.Usb.UsbManager _usbManager;
        private string _packageName;

        public static string AppDirectory => AppContext.BaseDirectory;

        public override Context ApplicationContext => Application.Instance;

        public override AssetManager Assets
        {
            get
            {
                lock (_gate)
                {
                    var dir = System.Environment.GetEnvironmentVariable("ANDROID_ASSETS_DIR");
                    return _assets ??= new AssetManager(string.IsNullOrEmpty(dir) ? Path.Combine(AppDirectory, "Assets") : dir);
                }
            }
        }

        public override string PackageName
        {
            get
            {
                lock (_gate) return _packageName ??= ReadPackageName();
            }
        }

        public override Resources Resources
        {
            get
            {
                lock (_gate) return _resources ??= new Resources(ReadDisplay());
            }
        }

        /// <summary>data/&lt;package&gt;/files in the device's folder (see Android.OS.Environment).</summary>
        public override Java.IO.File FilesDir
        {
            get
            {
                var path = Path.Combine(Android.OS.Environment.DeviceRoot, "data", PackageName, "files");
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }

        public override Java.Lang.Object GetSystemService(string name)
        {
            lock (_gate)
            {
                switch (name)
                {
                    case InputMethodService:
                        return _inputMethodManager ??= new Android.Views.InputMethods.InputMethodManager();
                    case LayoutInflaterService:
                        return new LayoutInflater(Application.Instance);
                    case UsbService:
                        return _usbManager ??= new Android.Hardware.Usb.UsbManager();
                    // Only three service names are answered; Android also returns managers for
                    // many others, such as ConnectivityService or NotificationService, which give
                    // null in this stub.
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Hands the intent to the app that handles it. The console device has no other apps: a link, a file
        /// or a settings screen is announced on the console, so the user can open it on this machine.
        /// </summary>
        public override void StartActivity(Intent intent)
        {
            // Never starts an activity and never throws; Android launches the matching activity
            // and throws ActivityNotFoundException when no activity handles the intent.
            if (intent.Action == Intent.ActionView && intent.Data != null)
            {
                var data = intent.Data;
                if (data.Scheme == "file")
                {
                    DeviceScreen.Notify($"Open file: {data.Path} ({intent.Type ?? "*/*"})");
                }
                else
                {
                    DeviceScreen.Notify($"Open link: {data}");
                }
                return;
            }
            if (intent.Action == Android.Provider.Settings.ActionBluetoothSettings)
            {
                var adapter = Android.Bluetooth.BluetoothAdapter.DefaultAdapter;
                var paired = adapter == null ? "no Bluetooth" : string.Join(", ", adapter.BondedDevices.Select(d => $"{d.Name} ({d.Address})"));
                DeviceScreen.Notify($"Bluetooth settings: paired devices: {paired}");
                return;
            }
            DeviceScreen.Notify($"No app on this device handles {intent}");
        }

        public override void SendBroadcast(Intent intent)
        {
            (BroadcastReceiver Receiver, IntentFilter Filter)[] receivers;
            lock (_gate) receivers = _receivers.Where(r => r.Filter.HasAction(intent.Action)).OrderByDescending(r => r.Filter.Priority).ToArray();
            foreach (var (receiver, _) in receivers)
            {
                ActivityThread.Post(() => receiver.OnReceive(Application.Instance, intent));
            }
        }

        public override Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (_gate) _receivers.Add((receiver, filter));
            // Always returns null; Android returns the current sticky broadcast that matches the
            // filter, when there is one.
            return null;
        }

        public override void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (_gate)
            {
                if (_receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                {
                    // Android reports this case as Java.Lang.IllegalArgumentException rather than
                    // System.ArgumentException.
                    throw new ArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        /// <summary>
        /// On Android, normal permissions such as INTERNET are granted at install and report
        /// Granted; here any permission that was not preset or allowed in the dialog reports
        /// Denied.
        /// </summary>
        public override Permission CheckSelfPermission(string permission) => PermissionStore.Check(permission);

        private static string ReadPackageName()
        {
            var manifest = Path.Combine(AppDirectory, "AndroidManifest.xml");
            if (File.Exists(manifest))
            {
                var package = (string)XDocument.Load(manifest).Root?.Attribute("package");
                if (!string.IsNullOrEmpty(package)) return package;
            }
            var entry = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "app";
            return entry.ToLowerInvariant();
        }

        /// <summary>The console device's screen: ANDROID_DISPLAY as "width x height @ dpi", else 1080x1920 @ 420 dpi.</summary>
        private static Android.Util.DisplayMetrics ReadDisplay()
        {
            int width = 1080, height = 1920, dpi = 420;
            var spec = System.Environment.GetEnvironmentVariable("ANDROID_DISPLAY");
            if (!string.IsNullOrEmpty(spec))
            {
                var parts = spec.Split('x', '@');
                if (parts.Length >= 2 && int.TryParse(parts[0], out var w) && int.TryParse(parts[1], out var h))
                {
                    width = w;
                    height = h;
                }
                if (parts.Length >= 3 && int.TryParse(parts[2], out var d)) dpi = d;
            }
            return new Android.Util.DisplayMetrics { WidthPixels = width, HeightPixels = height, DensityDpi = dpi, Density = dpi / 160f };
        }
    }
}
