// Stands in for the Android.OS bindings of Mono.Android: the main thread's message loop, build
// information, external storage, StrictMode and the small value types the activities pass around.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.OS
{
    /// <summary>The saved instance state handed to OnCreate; the activities here never read or write it.</summary>
    public sealed class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }

    /// <summary>The token of a window, as returned by View.WindowToken.</summary>
    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public interface IParcelable
    {
    }

    public static class Build
    {
        /// <summary>
        /// The Android version the console device reports. Read from ANDROID_VERSION_RELEASE and ANDROID_SDK_INT
        /// when set; otherwise the device reports Android 13 (API 33).
        /// </summary>
        public static class VERSION
        {
            public static string Release { get; } = System.Environment.GetEnvironmentVariable("ANDROID_VERSION_RELEASE") ?? "13";

            public static int SdkInt { get; } = int.TryParse(System.Environment.GetEnvironmentVariable("ANDROID_SDK_INT"), out var sdk) ? sdk : 33;

            public static string Sdk => SdkInt.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The device's shared storage. The console device keeps it in a folder on this machine: ANDROID_DEVICE_DIR
    /// when set, otherwise "AndroidDevice" in the user's local application data; "sdcard" in there is the
    /// external storage.
    /// </summary>
    public static class Environment
    {
        public const string MediaMounted = "mounted";
        public const string MediaUnmounted = "unmounted";

        public static string DirectoryDownloads => "Download";

        public static string DirectoryPictures => "Pictures";

        internal static string DeviceRoot
        {
            get
            {
                var root = System.Environment.GetEnvironmentVariable("ANDROID_DEVICE_DIR");
                if (string.IsNullOrEmpty(root))
                {
                    root = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create), "AndroidDevice");
                }
                return root;
            }
        }

        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var path = Path.Combine(DeviceRoot, "sdcard");
                Directory.CreateDirectory(path);
                // Android's shared storage always holds its public folders.
                Directory.CreateDirectory(Path.Combine(path, DirectoryDownloads));
                Directory.CreateDirectory(Path.Combine(path, DirectoryPictures));
                return new Java.IO.File(path);
            }
        }

        /// <summary>"mounted" when the storage folder can be created and written, otherwise "unmounted".</summary>
        public static string ExternalStorageState
        {
            get
            {
                try
                {
                    var dir = ExternalStorageDirectory.Path;
                    var probe = Path.Combine(dir, ".probe");
                    File.WriteAllBytes(probe, Array.Empty<byte>());
                    File.Delete(probe);
                    return MediaMounted;
                }
                catch (IOException)
                {
                    return MediaUnmounted;
                }
                catch (UnauthorizedAccessException)
                {
                    return MediaUnmounted;
                }
            }
        }

        /// <summary>The public folder of the given type (e.g. "Download") on external storage; created as Android keeps it.</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var path = Path.Combine(ExternalStorageDirectory.Path, type ?? string.Empty);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public sealed class StrictMode
    {
        private static VmPolicy _vmPolicy = VmPolicy.Lax;

        /// <summary>Replaces the VM policy. The console device runs no StrictMode checks, so the policy is only kept.</summary>
        public static void SetVmPolicy(VmPolicy policy)
        {
            _vmPolicy = policy ?? throw new ArgumentNullException(nameof(policy));
        }

        public static VmPolicy GetVmPolicy() => _vmPolicy;

        public sealed class VmPolicy : Java.Lang.Object
        {
            public static readonly VmPolicy Lax = new VmPolicy(Array.Empty<string>());

            private VmPolicy(IReadOnlyList<string> penalties)
            {
                Penalties = penalties;
            }

            internal IReadOnlyList<string> Penalties { get; }

            public sealed class Builder : Java.Lang.Object
            {
                private readonly List<string> _penalties = new List<string>();

                /// <summary>A builder with no detections and no penalties builds a policy that checks nothing.</summary>
                public VmPolicy Build() => new VmPolicy(_penalties.ToArray());
            }
        }
    }

    /// <summary>
    /// A thread's message loop. The console host prepares the main looper on its main thread and runs it: every
    /// Handler post, Device.BeginInvokeOnMainThread and await continuation on the main thread runs from here.
    /// </summary>
    public sealed class Looper
    {
        [ThreadStatic]
        private static Looper _mine;
        private static Looper _main;

        private Looper()
        {
            Thread = Thread.CurrentThread;
            Queue = new MessageQueue();
        }

        public Thread Thread { get; }

        public MessageQueue Queue { get; }

        public static Looper MainLooper => _main;

        public bool IsCurrentThread => Thread.CurrentThread == Thread;

        public static void Prepare()
        {
            if (_mine != null) throw new Java.Lang.RuntimeException("Only one Looper may be created per thread");
            _mine = new Looper();
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(_mine));
        }

        public static void PrepareMainLooper()
        {
            Prepare();
            if (_main != null) throw new Java.Lang.RuntimeException("The main Looper has already been prepared.");
            _main = _mine;
        }

        public static Looper MyLooper() => _mine;

        public static MessageQueue MyQueue() => _mine?.Queue;

        /// <summary>Runs the current thread's queue until Quit.</summary>
        public static void Loop()
        {
            var me = _mine ?? throw new Java.Lang.RuntimeException("No Looper; Looper.Prepare() wasn't called on this thread.");
            me.Queue.Run();
        }

        public void Quit() => Queue.Quit();

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Queue.Enqueue(() => d(state), 0);

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    ExceptionDispatchInfo error = null;
                    _looper.Queue.Enqueue(() =>
                    {
                        try { d(state); }
                        catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                        finally { done.Set(); }
                    }, 0);
                    done.Wait();
                    error?.Throw();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public sealed class MessageQueue
    {
        private readonly object _gate = new object();
        private readonly List<(long Due, long Seq, Action Work)> _messages = new List<(long, long, Action)>();
        private readonly List<IIdleHandler> _idleHandlers = new List<IIdleHandler>();
        private long _seq;
        private bool _quitting;

        public interface IIdleHandler
        {
            /// <summary>Runs when the queue has no message due; returning false removes the handler.</summary>
            bool QueueIdle();
        }

        /// <summary>True when no message is due now.</summary>
        public bool IsIdle
        {
            get
            {
                lock (_gate)
                {
                    return _messages.Count == 0 || _messages[0].Due > SystemClock.UptimeMillis();
                }
            }
        }

        public void AddIdleHandler(IIdleHandler handler)
        {
            lock (_gate) _idleHandlers.Add(handler);
        }

        public void RemoveIdleHandler(IIdleHandler handler)
        {
            lock (_gate) _idleHandlers.Remove(handler);
        }

        internal bool Enqueue(Action work, long delayMillis)
        {
            lock (_gate)
            {
                if (_quitting) return false;
                var message = (SystemClock.UptimeMillis() + Math.Max(0, delayMillis), _seq++, work);
                int i = _messages.Count;
                while (i > 0 && (_messages[i - 1].Due > message.Item1)) i--;
                _messages.Insert(i, message);
                Monitor.PulseAll(_gate);
                return true;
            }
        }

        internal void Quit()
        {
            lock (_gate)
            {
                _quitting = true;
                Monitor.PulseAll(_gate);
            }
        }

        internal void Run()
        {
            bool idleRan = false;
            while (true)
            {
                Action work = null;
                IIdleHandler[] idle = null;
                lock (_gate)
                {
                    if (_quitting) return;
                    long now = SystemClock.UptimeMillis();
                    if (_messages.Count > 0 && _messages[0].Due <= now)
                    {
                        work = _messages[0].Work;
                        _messages.RemoveAt(0);
                        idleRan = false;
                    }
                    else if (!idleRan)
                    {
                        idle = _idleHandlers.ToArray();
                        idleRan = true;
                    }
                    else
                    {
                        int wait = _messages.Count > 0 ? (int)Math.Min(int.MaxValue, _messages[0].Due - now) : Timeout.Infinite;
                        Monitor.Wait(_gate, wait);
                        continue;
                    }
                }

                if (work != null)
                {
                    Dispatch(work);
                }
                else
                {
                    foreach (var handler in idle)
                    {
                        bool keep = true;
                        Dispatch(() => keep = handler.QueueIdle());
                        if (!keep) RemoveIdleHandler(handler);
                    }
                }
            }
        }

        /// <summary>
        /// An exception escaping a message goes to AndroidEnvironment.UnhandledExceptionRaiser; unless a handler
        /// marks it handled, it ends the loop (the app crashes), as on Android.
        /// </summary>
        private static void Dispatch(Action work)
        {
            try
            {
                work();
            }
            catch (Exception e)
            {
                if (!Android.Runtime.AndroidEnvironment.RaiseThrowable(e))
                {
                    ExceptionDispatchInfo.Capture(e).Throw();
                }
            }
        }
    }

    public static class SystemClock
    {
        private static readonly System.Diagnostics.Stopwatch Clock = System.Diagnostics.Stopwatch.StartNew();

        /// <summary>Milliseconds since the device started (here: since the host started).</summary>
        public static long UptimeMillis() => Clock.ElapsedMilliseconds;
    }

    /// <summary>Posts work to a looper's queue.</summary>
    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper)
        {
            Looper = looper ?? throw new ArgumentNullException(nameof(looper));
        }

        public Looper Looper { get; }

        public bool Post(Action action) => Looper.Queue.Enqueue(action, 0);

        public bool PostDelayed(Action action, long delayMillis) => Looper.Queue.Enqueue(action, delayMillis);
    }
}
