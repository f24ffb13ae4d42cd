// Stands in for the platform services of Xamarin.Forms.Platform.Android (Device.PlatformServices and Device.Info):
// main-thread dispatch over the main looper, timers, the animation ticker, named sizes, application storage,
// opening links, and the console device's screen size.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class ConsolePlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly Context _context;
        private Assembly[] _assemblies;

        public ConsolePlatformServices(Context context)
        {
            _context = context;
        }

        private static Looper Main => Looper.MainLooper ?? throw new InvalidOperationException("The main looper is not prepared.");

        public bool IsInvokeRequired => !Main.IsCurrentThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// The theme comes from the ANDROID_UI_MODE environment variable: "night", in any letter
        /// case, gives Dark, and any other value or none gives Light, whereas Xamarin.Forms on
        /// Android reads the night mode of the device's configuration.
        /// </summary>
        public OSAppTheme RequestedTheme =>
            string.Equals(System.Environment.GetEnvironmentVariable("ANDROID_UI_MODE"), "night", StringComparison.OrdinalIgnoreCase) ? OSAppTheme.Dark : OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => new Handler(Main).Post(action);

        public Ticker CreateTicker() => new LooperTicker();

        /// <summary>The app's assemblies: those loaded and every assembly shipped beside the app, as in an APK.</summary>
        public Assembly[] GetAssemblies()
        {
            if (_assemblies == null)
            {
                foreach (var file in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.dll"))
                {
                    try
                    {
                        var name = AssemblyName.GetAssemblyName(file);
                        if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => AssemblyName.ReferenceMatchesDefinition(a.GetName(), name)))
                        {
                            Assembly.Load(name);
                        }
                    }
                    catch (Exception e) when (e is BadImageFormatException || e is FileLoadException || e is FileNotFoundException)
                    {
                    }
                }
                _assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
            }
            return _assemblies;
        }

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        /// <summary>The Android platform's font sizes (in scaled pixels) for named sizes.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // The size depends on the named size alone, because targetElementType and useOldSizes
            // are ignored, whereas Xamarin.Forms on Android also takes them into account.
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppFilesStorage(_context.FilesDir.Path);

        /// <summary>Opens the link in whichever app handles it, as Android does with a view intent.</summary>
        public void OpenUriAction(Uri uri)
        {
            var intent = new Intent(Intent.ActionView);
            intent.SetData(global::Android.Net.Uri.Parse(uri.ToString()));
            intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
            _context.StartActivity(intent);
        }

        /// <summary>Runs the callback on the main thread after each interval while it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var handler = new Handler(Main);
            long millis = (long)Math.Max(0, interval.TotalMilliseconds);
            void Tick()
            {
                if (callback()) handler.PostDelayed(Tick, millis);
            }
            handler.PostDelayed(Tick, millis);
        }

        public void QuitApplication()
        {
            if (_context is Activity activity) activity.FinishAffinity();
        }

        /// <summary>The size a view would take on its own: text views by their text in the default font, others nothing.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? (view as Editor)?.Text;
            double fontSize = (view as Label)?.FontSize ?? (view as Button)?.FontSize ?? 14;
            if (text == null) return new SizeRequest(new Size(0, 0));
            // The size is estimated from the text alone, whereas Xamarin.Forms on Android measures
            // the native view: each character is 0.55 of the font size wide and a line is 1.35 of
            // it high. For example, twenty characters at size 14 are 154 wide, and a width
            // constraint of 100 wraps them to Math.Ceiling(1.54) = 2 lines, giving 100 by 37.8.
            double charWidth = fontSize * 0.55, lineHeight = fontSize * 1.35;
            double width = text.Length * charWidth;
            double lines = 1;
            if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && width > widthConstraint)
            {
                lines = Math.Ceiling(width / widthConstraint);
                width = widthConstraint;
            }
            return new SizeRequest(new Size(width, lines * lineHeight));
        }

        /// <summary>Drives animations: while enabled, sends a frame signal on the main thread about every 16 ms.</summary>
        private sealed class LooperTicker : Ticker
        {
            private Timer _timer;
            private int _pending;

            protected override void EnableTimer()
            {
                _timer ??= new Timer(_ =>
                {
                    // One frame in flight at a time, so a busy main thread is not flooded.
                    if (Interlocked.Exchange(ref _pending, 1) == 1) return;
                    new Handler(Main).Post(() =>
                    {
                        Interlocked.Exchange(ref _pending, 0);
                        SendSignals();
                    });
                }, null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        /// <summary>The app's private files folder on the device, where Application.Properties are saved.</summary>
        private sealed class AppFilesStorage : IIsolatedStorageFile
        {
            private readonly string _root;

            public AppFilesStorage(string root)
            {
                _root = root;
                Directory.CreateDirectory(_root);
            }

            private string Full(string path) => Path.Combine(_root, path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
                => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
                => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    /// <summary>The console device's screen, in pixels and in Xamarin.Forms units.</summary>
    internal sealed class ConsoleDeviceInfo : DeviceInfo
    {
        private readonly global::Android.Util.DisplayMetrics _metrics;

        public ConsoleDeviceInfo(Context context)
        {
            _metrics = context.Resources.DisplayMetrics;
        }

        public override Size PixelScreenSize => new Size(_metrics.WidthPixels, _metrics.HeightPixels);

        public override Size ScaledScreenSize => new Size(_metrics.WidthPixels / _metrics.Density, _metrics.HeightPixels / _metrics.Density);

        public override double ScalingFactor => _metrics.Density;
    }
}
