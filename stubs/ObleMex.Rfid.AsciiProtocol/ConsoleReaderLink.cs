// Stands in for the far end of a reader's serial link: the console device's RFID reader, which speaks the ASCII protocol.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;

namespace ObleMex.Rfid.AsciiProtocol
{
    /// <summary>
    /// The console's RFID reader at the other end of a Bluetooth link. It answers the commands sent
    /// to it: ".iv" keeps its inventory settings ("-x" resets them, "-o" power) and, unless
    /// told to take no action, inventories its field, which holds no tag until one is presented;
    /// ".bc" starts its imager for the scan time ("-t", 3 seconds by default) and answers the first
    /// barcode held up to it, or "ER: 006" when none is. A tag presented to it on the console
    /// (<see cref="ConsoleDevice.DeviceInput.RfidTagRead"/>) is read as a trigger pull: the reader
    /// reports an inventory response holding that tag (a typed tag has no signal strength, so no
    /// "RI:" line follows it). A barcode held up while no ".bc" runs is read as a trigger pull
    /// in barcode mode: the reader reports a barcode response holding it. Other commands answer
    /// "ER: 001", as an unknown command does.
    /// </summary>
    internal sealed class ConsoleReaderLink
    {
        private readonly BlockingCollection<byte[]> _toApp = new BlockingCollection<byte[]>();
        private readonly StringBuilder _fromApp = new StringBuilder();
        private readonly object _lock = new object();
        private Timer _barcodeTimeout;
        private string _barcodeCommandLine;
        private bool _closed;
        private byte[] _unread;
        private int _unreadOffset;

        public ConsoleReaderLink(string name, string address)
        {
            Name = name;
            Address = address;
            ConsoleDevice.DeviceInput.RfidTagRead += OnTagPresented;
            ConsoleDevice.DeviceInput.BarcodeScanned += OnBarcodeHeldUp;
        }

        public string Name { get; }

        public string Address { get; }

        public int OutputPower { get; private set; } = LibraryConfiguration.Current.MaximumOutputPower;

        /// <summary>
        /// Blocks until the reader sends something; 0 once the link is closed. Called by the
        /// transport's reading thread only.
        /// </summary>
        public int Read(byte[] buffer)
        {
            if (_unread == null)
            {
                try
                {
                    _unread = _toApp.Take();
                    _unreadOffset = 0;
                }
                catch (InvalidOperationException)
                {
                    return 0;
                }
            }

            var count = Math.Min(_unread.Length - _unreadOffset, buffer.Length);
            Array.Copy(_unread, _unreadOffset, buffer, 0, count);
            _unreadOffset += count;
            if (_unreadOffset >= _unread.Length)
                _unread = null;
            return count;
        }

        public void Write(byte[] bytes)
        {
            var lines = new List<string>();
            lock (_lock)
            {
                if (_closed)
                    throw new System.IO.IOException("The Bluetooth link is closed.");
                foreach (var b in bytes)
                {
                    if (b == '\n')
                    {
                        lines.Add(_fromApp.ToString().TrimEnd('\r'));
                        _fromApp.Clear();
                    }
                    else
                    {
                        _fromApp.Append((char)b);
                    }
                }
            }
            foreach (var line in lines)
                if (line.Trim().Length > 0)
                    Execute(line.Trim());
        }

        public void Close()
        {
            lock (_lock)
            {
                if (_closed)
                    return;
                _closed = true;
                _barcodeTimeout?.Dispose();
                _barcodeTimeout = null;
                _barcodeCommandLine = null;
            }
            ConsoleDevice.DeviceInput.RfidTagRead -= OnTagPresented;
            ConsoleDevice.DeviceInput.BarcodeScanned -= OnBarcodeHeldUp;
            _toApp.CompleteAdding();
        }

        private void Execute(string commandLine)
        {
            var parts = commandLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var options = ParseOptions(parts);
            switch (parts[0].ToLowerInvariant())
            {
                case ".iv":
                    Inventory(commandLine, options);
                    break;
                case ".bc":
                    StartBarcodeScan(commandLine, options);
                    break;
                default:
                    Send("CS: " + commandLine, "ER: 001");
                    break;
            }
        }

        private void Inventory(string commandLine, Dictionary<string, string> options)
        {
            lock (_lock)
            {
                if (options.ContainsKey("-x"))
                    OutputPower = LibraryConfiguration.Current.MaximumOutputPower;
                if (options.TryGetValue("-o", out var power))
                {
                    if (!int.TryParse(power, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
                        || value < LibraryConfiguration.Current.MinimumOutputPower
                        || value > LibraryConfiguration.Current.MaximumOutputPower)
                    {
                        // Parameter out of range.
                        Send("CS: " + commandLine, "ER: 005");
                        return;
                    }
                    OutputPower = value;
                }
            }

            // The field holds no tag but the ones presented, which are reported as they come.
            Send("CS: " + commandLine, "OK:");
        }

        private void StartBarcodeScan(string commandLine, Dictionary<string, string> options)
        {
            var seconds = 3;
            if (options.TryGetValue("-t", out var time) && (!int.TryParse(time, NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds) || seconds < 1 || seconds > 9))
            {
                Send("CS: " + commandLine, "ER: 005");
                return;
            }

            lock (_lock)
            {
                if (_barcodeCommandLine != null)
                {
                    // The imager is already scanning for an earlier command.
                    Send("CS: " + commandLine, "ER: 002");
                    return;
                }
                _barcodeCommandLine = commandLine;
                Send("CS: " + commandLine);
                _barcodeTimeout = new Timer(_ => EndBarcodeScan(null), null, TimeSpan.FromSeconds(seconds), Timeout.InfiniteTimeSpan);
            }
        }

        private void OnBarcodeHeldUp(string barcode)
        {
            lock (_lock)
            {
                if (_barcodeCommandLine == null)
                {
                    if (!_closed)
                        Send("CS: .bc", "BC: " + barcode, "OK:");
                    return;
                }
            }

            EndBarcodeScan(barcode);
        }

        private void EndBarcodeScan(string barcode)
        {
            lock (_lock)
            {
                if (_barcodeCommandLine == null || _closed)
                    return;
                _barcodeCommandLine = null;
                _barcodeTimeout?.Dispose();
                _barcodeTimeout = null;
                if (barcode == null)
                    Send("ER: 006");
                else
                    Send("BC: " + barcode, "OK:");
            }
        }

        private void OnTagPresented(string epc)
        {
            var tag = (epc ?? string.Empty).Trim().ToUpperInvariant();
            if (tag.Length == 0)
                return;
            lock (_lock)
            {
                if (!_closed)
                    Send("CS: .iv", "EP: " + tag, "OK:");
            }
        }

        private void Send(params string[] lines)
        {
            if (_toApp.IsAddingCompleted)
                return;
            var text = string.Join(string.Empty, Array.ConvertAll(lines, x => x + "\r\n"));
            _toApp.Add(Encoding.ASCII.GetBytes(text));
        }

        private static Dictionary<string, string> ParseOptions(string[] parts)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 1; i < parts.Length; i++)
            {
                if (!parts[i].StartsWith("-", StringComparison.Ordinal))
                    continue;
                var option = parts[i];
                var value = i + 1 < parts.Length && !parts[i + 1].StartsWith("-", StringComparison.Ordinal) ? parts[++i] : string.Empty;
                options[option] = value;
            }
            return options;
        }
    }
}
