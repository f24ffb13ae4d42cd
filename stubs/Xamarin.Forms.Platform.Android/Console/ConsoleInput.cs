// Part of the Xamarin.Forms.Platform.Android stand-in: the console's input and output. A reader thread takes the
// typed (or piped) lines and hands each to the main thread; a watcher shows the screen once the app has settled
// (no change for a short while and nothing shown as busy), so piped commands act on the screen they were meant for.
// End of input closes the app once it has settled.
using System;
using System.Threading;
using Android.OS;
using ConsoleDevice;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class ConsoleInput
    {
        private static readonly int QuietMillis = Setting("TESSALINK_SETTLE_MS", 400);
        private static readonly int MaxWaitMillis = Setting("TESSALINK_MAX_WAIT_MS", 30000);

        private readonly ConsoleScreen _screen;
        private readonly Handler _main;
        private readonly object _gate = new object();
        private readonly bool _interactive = !Console.IsInputRedirected;
        private Thread _reader;
        private Thread _watcher;
        private volatile bool _stopped;
        private int _posted;
        private int _handled;
        private bool _printRequested = true;
        private bool _settleWanted;
        private bool _printed;
        private long _requestedAt;
        private int _renderPending;
        private volatile bool _promptShown;

        public ConsoleInput(ConsoleScreen screen, Handler main)
        {
            _screen = screen;
            _main = main;
        }

        public void Start()
        {
            if (_reader != null) return;
            _requestedAt = System.Environment.TickCount64;
            _watcher = new Thread(Watch) { IsBackground = true, Name = "console screen" };
            _reader = new Thread(Read) { IsBackground = true, Name = "console input" };
            _watcher.Start();
            _reader.Start();
        }

        public void Stop()
        {
            _stopped = true;
            lock (_gate) Monitor.PulseAll(_gate);
        }

        private static int Setting(string name, int fallback) => int.TryParse(System.Environment.GetEnvironmentVariable(name), out var value) && value >= 0 ? value : fallback;

        private void Read()
        {
            WaitForPrint();
            while (!_stopped)
            {
                if (_interactive && !_promptShown) Console.Write("> ");
                var line = Console.ReadLine();
                _promptShown = false;
                if (line == null)
                {
                    // End of input: let the last action finish, then close the app.
                    lock (_gate)
                    {
                        _settleWanted = true;
                        _printed = false;
                        _requestedAt = System.Environment.TickCount64;
                    }
                    WaitForPrint();
                    if (!_stopped) _main.Post(() => _screen.Execute("quit"));
                    return;
                }
                if (!_interactive) Console.WriteLine("> " + line);
                var trimmed = line.Trim();
                if (trimmed.StartsWith("wait", StringComparison.OrdinalIgnoreCase) && (trimmed.Length == 4 || trimmed[4] == ' '))
                {
                    var arg = trimmed.Substring(4).Trim();
                    Thread.Sleep(int.TryParse(arg, out var ms) && ms >= 0 ? ms : 1000);
                    RequestPrint();
                    WaitForPrint();
                    continue;
                }
                if (trimmed.Length == 0 || trimmed.Equals("show", StringComparison.OrdinalIgnoreCase))
                {
                    RequestPrint();
                    WaitForPrint();
                    continue;
                }
                lock (_gate) _posted++;
                RequestPrint();
                _main.Post(() =>
                {
                    bool done = false;
                    try
                    {
                        done = _screen.Execute(trimmed);
                    }
                    finally
                    {
                        lock (_gate)
                        {
                            _handled++;
                            // A command that did nothing shows no new screen.
                            if (!done)
                            {
                                _printRequested = false;
                                _printed = true;
                            }
                            Monitor.PulseAll(_gate);
                        }
                    }
                });
                WaitForPrint();
            }
        }

        private void RequestPrint()
        {
            lock (_gate)
            {
                _printRequested = true;
                _printed = false;
                _requestedAt = System.Environment.TickCount64;
            }
        }

        private void WaitForPrint()
        {
            lock (_gate)
            {
                while (!_printed && !_stopped) Monitor.Wait(_gate, 200);
            }
        }

        /// <summary>Renders the screen on the main thread every 100 ms and prints it once it has settled and changed (or was asked for).</summary>
        private void Watch()
        {
            string lastSeen = null, lastPrinted = null;
            long lastChange = System.Environment.TickCount64;
            int lastHandled = -1;
            string lastError = null;
            while (!_stopped)
            {
                Thread.Sleep(100);
                foreach (var notice in DeviceScreen.TakeNotices()) Console.WriteLine("   » " + notice);

                (string Text, bool Busy)? snapshot = null;
                int seenHandled = 0;
                if (Interlocked.CompareExchange(ref _renderPending, 1, 0) != 0) continue;
                using (var done = new ManualResetEventSlim())
                {
                    if (!_main.Post(() =>
                    {
                        try
                        {
                            // Commands run on this thread too, so this count matches the rendered screen.
                            lock (_gate) seenHandled = _handled;
                            snapshot = _screen.Render();
                            lastError = null;
                        }
                        catch (Exception e)
                        {
                            // The screen could not be read from the page tree: say why once, and keep trying.
                            var message = e.GetType().Name + ": " + e.Message;
                            if (message != lastError) Console.WriteLine("   ! the screen cannot be shown: " + message);
                            lastError = message;
                        }
                        finally
                        {
                            Interlocked.Exchange(ref _renderPending, 0);
                            done.Set();
                        }
                    }))
                    {
                        return;
                    }
                    // A main thread busy for long is waited for on the next rounds.
                    if (!done.Wait(1000)) continue;
                }
                if (snapshot == null) continue;
                var (text, busy) = snapshot.Value;
                long now = System.Environment.TickCount64;
                if (text != lastSeen || seenHandled != lastHandled)
                {
                    lastSeen = text;
                    lastHandled = seenHandled;
                    lastChange = now;
                }
                lock (_gate)
                {
                    bool idle = seenHandled == _posted;
                    bool settled = idle && !busy && now - lastChange >= QuietMillis;
                    bool overdue = (_printRequested || _settleWanted) && now - _requestedAt >= MaxWaitMillis;
                    bool print = (settled || overdue) && (_printRequested || text != lastPrinted);
                    if (print)
                    {
                        // Printed before the reader is woken, so the next command's echo follows this screen.
                        lastPrinted = text;
                        Console.Write(text);
                        if (_interactive)
                        {
                            Console.Write("> ");
                            _promptShown = true;
                        }
                        Console.Out.Flush();
                        _printRequested = false;
                        _printed = true;
                        Monitor.PulseAll(_gate);
                    }
                    if ((settled || overdue) && _settleWanted)
                    {
                        _settleWanted = false;
                        _printed = true;
                        Monitor.PulseAll(_gate);
                    }
                }
            }
        }
    }
}
