// Stands in for the Android.Bluetooth, Android.Hardware.Usb and Android.Nfc bindings of Mono.Android: the
// console device's Bluetooth pairings, the USB devices of this machine, and its NFC antenna (tags typed on
// the console with "nfc", delivered to the foreground activity as Android's NFC service does).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using ConsoleDevice;

namespace Android.Bluetooth
{
    /// <summary>
    /// Imitates Android's Bluetooth, USB and NFC bindings on the console device, with pairings from
    /// an environment variable, USB devices from sysfs and NFC tags from console input.
    /// </summary>
    public sealed class BluetoothDevice : Java.Lang.Object, IParcelable
    {
        internal BluetoothDevice(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; }

        public string Address { get; }

        public override string ToString() => Address;
    }

    /// <summary>
    /// The console device's Bluetooth adapter. Its paired devices come from ANDROID_BLUETOOTH_PAIRED
    /// ("name=AA:BB:CC:DD:EE:FF;..."); without it the device has one pairing, the console's RFID reader, whose
    /// reads are the tags typed with "rfid".
    /// </summary>
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        private static readonly Lazy<BluetoothAdapter> Default = new Lazy<BluetoothAdapter>(() => new BluetoothAdapter(ReadPairings()));
        private readonly List<BluetoothDevice> _bonded;

        private BluetoothAdapter(List<BluetoothDevice> bonded)
        {
            _bonded = bonded;
        }

        /// <summary>
        /// Never null here, whereas Android's default adapter is null on hardware without
        /// Bluetooth.
        /// </summary>
        public static BluetoothAdapter DefaultAdapter => Default.Value;

        /// <summary>
        /// Always true here, whereas Android reports whether the radio is actually on.
        /// </summary>
        public bool IsEnabled => true;

        public ICollection<BluetoothDevice> BondedDevices => _bonded.ToList();

        /// <summary>
        /// There is no address check here and any string gives a device, whereas Android throws
        /// IllegalArgumentException for a malformed address.
        /// </summary>
        public BluetoothDevice GetRemoteDevice(string address)
        {
            return _bonded.FirstOrDefault(d => string.Equals(d.Address, address, StringComparison.OrdinalIgnoreCase))
                ?? new BluetoothDevice(null, address.ToUpperInvariant());
        }

        private static List<BluetoothDevice> ReadPairings()
        {
            var spec = System.Environment.GetEnvironmentVariable("ANDROID_BLUETOOTH_PAIRED");
            if (spec == null)
            {
                return new List<BluetoothDevice> { new BluetoothDevice("Console RFID reader", "00:00:00:00:00:01") };
            }
            return spec.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(p => p.Split('=', 2))
                .Where(p => p.Length == 2)
                .Select(p => new BluetoothDevice(p[0], p[1].ToUpperInvariant()))
                .ToList();
        }
    }
}

namespace Android.Hardware.Usb
{
    public sealed class UsbDevice : Java.Lang.Object, IParcelable
    {
        internal UsbDevice(string deviceName, int vendorId, int productId, string sysfsPath)
        {
            DeviceName = deviceName;
            VendorId = vendorId;
            ProductId = productId;
            SysfsPath = sysfsPath;
        }

        /// <summary>The device node, "/dev/bus/usb/BBB/DDD".</summary>
        public string DeviceName { get; }

        public int VendorId { get; }

        public int ProductId { get; }

        internal string SysfsPath { get; }
    }

    /// <summary>The USB devices plugged into this machine (read from /sys/bus/usb/devices).</summary>
    public sealed class UsbManager : Java.Lang.Object
    {
        public const string ActionUsbDeviceAttached = "android.hardware.usb.action.USB_DEVICE_ATTACHED";
        public const string ActionUsbDeviceDetached = "android.hardware.usb.action.USB_DEVICE_DETACHED";
        public const string ExtraDevice = "device";

        internal UsbManager()
        {
        }

        public IDictionary<string, UsbDevice> DeviceList
        {
            get
            {
                var devices = new Dictionary<string, UsbDevice>();
                const string root = "/sys/bus/usb/devices";
                if (!Directory.Exists(root)) return devices;
                foreach (var dir in Directory.EnumerateDirectories(root))
                {
                    try
                    {
                        var vendorFile = Path.Combine(dir, "idVendor");
                        if (!File.Exists(vendorFile)) continue;
                        int vendor = Convert.ToInt32(File.ReadAllText(vendorFile).Trim(), 16);
                        int product = Convert.ToInt32(File.ReadAllText(Path.Combine(dir, "idProduct")).Trim(), 16);
                        int bus = int.Parse(File.ReadAllText(Path.Combine(dir, "busnum")).Trim());
                        int dev = int.Parse(File.ReadAllText(Path.Combine(dir, "devnum")).Trim());
                        var name = $"/dev/bus/usb/{bus:000}/{dev:000}";
                        devices[name] = new UsbDevice(name, vendor, product, dir);
                    }
                    catch (IOException)
                    {
                    }
                    catch (FormatException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
                return devices;
            }
        }

        /// <summary>True when the app may open the device: here, when this process can open its device node.</summary>
        public bool HasPermission(UsbDevice device)
        {
            try
            {
                using (File.Open(device.DeviceName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite)) return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

namespace Android.Nfc
{
    /// <summary>A tag in the NFC field.</summary>
    public sealed class Tag : Java.Lang.Object, IParcelable
    {
        private readonly byte[] _id;

        internal Tag(byte[] id)
        {
            _id = id;
        }

        public byte[] GetId() => (byte[])_id?.Clone();
    }

    public sealed class NdefRecord : Java.Lang.Object, IParcelable
    {
        public const short TnfWellKnown = 1;
        public static readonly byte[] RtdText = { (byte)'T' };

        /// <summary>
        /// The id is dropped and tnf, type and payload are not validated here, whereas Android
        /// keeps the id and throws on invalid combinations.
        /// </summary>
        public NdefRecord(short tnf, byte[] type, byte[] id, byte[] payload)
        {
            Tnf = tnf;
            _type = type ?? Array.Empty<byte>();
            _payload = payload ?? Array.Empty<byte>();
        }

        private readonly byte[] _type;
        private readonly byte[] _payload;

        public short Tnf { get; }

        public byte[] GetTypeInfo() => (byte[])_type.Clone();

        public byte[] GetPayload() => (byte[])_payload.Clone();

        /// <summary>A well-known text record: status byte (UTF-8, language length), language code, text.</summary>
        public static NdefRecord CreateTextRecord(string languageCode, string text)
        {
            // Null text gives an empty text record here, whereas Android throws
            // NullPointerException.
            var language = System.Text.Encoding.ASCII.GetBytes(languageCode ?? "en");
            var body = System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty);
            var payload = new byte[1 + language.Length + body.Length];
            payload[0] = (byte)language.Length;
            language.CopyTo(payload, 1);
            body.CopyTo(payload, 1 + language.Length);
            return new NdefRecord(TnfWellKnown, RtdText, Array.Empty<byte>(), payload);
        }
    }

    public sealed class NdefMessage : Java.Lang.Object, IParcelable
    {
        /// <summary>
        /// Null or empty record arrays are accepted here, whereas Android throws for them.
        /// </summary>
        public NdefMessage(NdefRecord[] records)
        {
            Records = records;
        }

        public NdefRecord[] GetRecords() => Records;

        private NdefRecord[] Records { get; }
    }

    /// <summary>
    /// The console device's NFC antenna. A tag typed with "nfc" goes to the activity that enabled foreground
    /// dispatch (as a new intent carrying the tag, its id and NDEF messages); with no such activity Android
    /// finds no app for it.
    /// </summary>
    public sealed class NfcAdapter : Java.Lang.Object
    {
        public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ActionTechDiscovered = "android.nfc.action.TECH_DISCOVERED";
        public const string ExtraId = "android.nfc.extra.ID";
        public const string ExtraNdefMessages = "android.nfc.extra.NDEF_MESSAGES";
        public const string ExtraTag = "android.nfc.extra.TAG";

        private static readonly Lazy<NfcAdapter> Default = new Lazy<NfcAdapter>(() => new NfcAdapter());
        private readonly object _gate = new object();
        private Activity _dispatchActivity;
        private PendingIntent _dispatchIntent;

        private NfcAdapter()
        {
            DeviceInput.NfcTagPresented += OnTagPresented;
        }

        /// <summary>The antenna is on unless ANDROID_NFC=off.</summary>
        public bool IsEnabled => !string.Equals(System.Environment.GetEnvironmentVariable("ANDROID_NFC"), "off", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Never null here, whereas Android gives null on a device without NFC.
        /// </summary>
        public static NfcAdapter GetDefaultAdapter(Context context) => Default.Value;

        /// <summary>
        /// The filters and tech lists are ignored here, so every presented tag goes to this
        /// activity, whereas Android delivers only matching tags, or all tags when filters are
        /// null.
        /// </summary>
        public void EnableForegroundDispatch(Activity activity, PendingIntent intent, IntentFilter[] filters, string[][] techLists)
        {
            lock (_gate)
            {
                _dispatchActivity = activity;
                _dispatchIntent = intent;
            }
        }

        public void DisableForegroundDispatch(Activity activity)
        {
            lock (_gate)
            {
                if (_dispatchActivity == activity)
                {
                    _dispatchActivity = null;
                    _dispatchIntent = null;
                }
            }
        }

        private void OnTagPresented(byte[] id, string ndefText)
        {
            if (!IsEnabled) return;
            PendingIntent target;
            lock (_gate) target = _dispatchActivity != null && !_dispatchActivity.IsFinishing ? _dispatchIntent : null;
            if (target == null)
            {
                DeviceScreen.Notify("No supported app for this NFC tag");
                return;
            }
            var tagIntent = new Intent(ndefText != null ? ActionNdefDiscovered : ActionTagDiscovered);
            tagIntent.PutExtra(ExtraTag, new Tag(id));
            tagIntent.PutExtra(ExtraId, id);
            if (ndefText != null)
            {
                tagIntent.PutExtra(ExtraNdefMessages, new IParcelable[] { new NdefMessage(new[] { NdefRecord.CreateTextRecord("en", ndefText) }) });
            }
            target.Send(null, 0, tagIntent);
        }
    }
}
