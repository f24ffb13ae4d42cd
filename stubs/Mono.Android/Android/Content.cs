// Stands in for the Android.Content bindings of Mono.Android: contexts, intents, intent filters and
// broadcast receivers, as the app and the console device pass them around.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    /// <summary>
    /// Imitates the Android.Content types as plain in-memory objects: a ContextWrapper forwards its
    /// members to its base context, an Intent keeps its extras in a dictionary, and assets are read
    /// from a folder on disk.
    /// </summary>
    [Flags]
    public enum ActivityFlags
    {
        ClearWhenTaskReset = 0x00080000,
        ClearTop = 0x04000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string BluetoothService = "bluetooth";
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string NfcService = "nfc";
        public const string UsbService = "usb";

        public abstract Context ApplicationContext { get; }

        public abstract AssetManager Assets { get; }

        public abstract string PackageName { get; }

        /// <summary>The app's private files folder.</summary>
        public abstract Java.IO.File FilesDir { get; }

        public abstract Resources Resources { get; }

        /// <summary>The system service of that name, or null when the device has none.</summary>
        public abstract Java.Lang.Object GetSystemService(string name);

        public abstract void StartActivity(Intent intent);

        public abstract void SendBroadcast(Intent intent);

        /// <summary>Registers a receiver for broadcasts matching the filter; returns the sticky intent (none here).</summary>
        public abstract Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter);

        public abstract void UnregisterReceiver(BroadcastReceiver receiver);

        public abstract Permission CheckSelfPermission(string permission);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper(Context baseContext)
        {
            BaseContext = baseContext;
        }

        public Context BaseContext { get; }

        public override Context ApplicationContext => BaseContext.ApplicationContext;

        public override AssetManager Assets => BaseContext.Assets;

        public override string PackageName => BaseContext.PackageName;

        public override Java.IO.File FilesDir => BaseContext.FilesDir;

        public override Resources Resources => BaseContext.Resources;

        public override Java.Lang.Object GetSystemService(string name) => BaseContext.GetSystemService(name);

        public override void StartActivity(Intent intent)
        {
            // Outside an activity there is no task to start the new activity in, unless the intent asks for one.
            if (!(this is Activity) && (intent.Flags & ActivityFlags.NewTask) == 0)
            {
                throw new Android.Util.AndroidRuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            }
            BaseContext.StartActivity(intent);
        }

        public override void SendBroadcast(Intent intent) => BaseContext.SendBroadcast(intent);

        public override Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => BaseContext.RegisterReceiver(receiver, filter);

        public override void UnregisterReceiver(BroadcastReceiver receiver) => BaseContext.UnregisterReceiver(receiver);

        public override Permission CheckSelfPermission(string permission) => BaseContext.CheckSelfPermission(permission);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>An explicit intent for a component (an activity class) of the app.</summary>
        public Intent(Context packageContext, Type type)
        {
            // The context is ignored here and only the class is recorded, whereas Android's
            // Intent(Context, Class) also takes the component's package from that context.
            Component = type;
        }

        public Intent(Intent original)
        {
            Action = original.Action;
            Data = original.Data;
            Type = original.Type;
            Flags = original.Flags;
            Component = original.Component;
            foreach (var pair in original._extras) _extras[pair.Key] = pair.Value;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public string DataString => Data?.ToString();

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public Type Component { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, byte[] value) => Put(name, value);

        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public Intent PutExtra(string name, IParcelable[] value) => Put(name, value);

        public string GetStringExtra(string name) => Get(name) as string;

        public byte[] GetByteArrayExtra(string name) => Get(name) as byte[];

        public Java.Lang.Object GetParcelableExtra(string name) => Get(name) as Java.Lang.Object;

        public IParcelable[] GetParcelableArrayExtra(string name) => Get(name) as IParcelable[];

        public bool HasExtra(string name) => _extras.ContainsKey(name);

        /// <summary>Copies this intent's extras (and data, where the target has none) into the target.</summary>
        internal Intent MergeInto(Intent target)
        {
            foreach (var pair in _extras) target._extras[pair.Key] = pair.Value;
            if (target.Data == null && Data != null) target.SetDataAndType(Data, Type);
            return target;
        }

        private Intent Put(string name, object value)
        {
            _extras[name] = value;
            return this;
        }

        private object Get(string name) => _extras.TryGetValue(name, out var value) ? value : null;

        public override string ToString() => $"Intent {{ act={Action} dat={DataString} typ={Type} flg=0x{(int)Flags:x} }}";
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();
        private readonly List<string> _categories = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public int Priority { get; set; }

        public void AddAction(string action)
        {
            if (!_actions.Contains(action)) _actions.Add(action);
        }

        public void AddCategory(string category)
        {
            if (!_categories.Contains(category)) _categories.Add(category);
        }

        public bool HasAction(string action) => _actions.Contains(action);

        public int CountActions() => _actions.Count;

        public string GetAction(int index) => _actions[index];
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum ConfigChanges
    {
        Mcc = 0x1,
        Mnc = 0x2,
        Locale = 0x4,
        Touchscreen = 0x8,
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Navigation = 0x40,
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000,
        LayoutDirection = 0x2000,
        FontScale = 0x40000000,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The app's packaged assets. The console device reads them from the "Assets" folder beside the app
    /// (or from the folder named by ANDROID_ASSETS_DIR).
    /// </summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        private readonly string _root;

        internal AssetManager(string root)
        {
            _root = root;
        }

        /// <summary>Names of the files and folders in an asset folder ("" is the top); empty when there is none.</summary>
        public string[] List(string path)
        {
            var dir = System.IO.Path.Combine(_root, path ?? string.Empty);
            if (!System.IO.Directory.Exists(dir)) return Array.Empty<string>();
            return System.IO.Directory.EnumerateFileSystemEntries(dir)
                .Select(System.IO.Path.GetFileName)
                .OrderBy(n => n, StringComparer.Ordinal)
                .ToArray();
        }

        public System.IO.Stream Open(string fileName)
        {
            var path = System.IO.Path.Combine(_root, fileName ?? string.Empty);
            if (fileName == null || !System.IO.File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(fileName);
            }
            return new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
        }
    }

    public sealed class Resources : Java.Lang.Object
    {
        internal Resources(Android.Util.DisplayMetrics displayMetrics)
        {
            DisplayMetrics = displayMetrics;
        }

        public Android.Util.DisplayMetrics DisplayMetrics { get; }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }

        /// <summary>The id of the app resource with that name and type ("drawable", "layout", ...); 0 when there is none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // The package, whether given in the name or as defPackage, is ignored here and only
            // the entry and type are looked up, whereas Android searches the named package.
            if (string.IsNullOrEmpty(name)) return 0;
            // A full name "package:type/entry" carries its own type.
            var colon = name.IndexOf(':');
            if (colon >= 0) name = name.Substring(colon + 1);
            var slash = name.IndexOf('/');
            if (slash >= 0)
            {
                defType = name.Substring(0, slash);
                name = name.Substring(slash + 1);
            }
            return Android.Runtime.AppResources.GetIdentifier(name, defType);
        }
    }
}
