// Stands in for the FTDI D2xx Java driver binding (Com.Ftdi.J2xx): FTDI USB serial devices of this machine,
// opened through the serial port the operating system gives them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Hardware.Usb;

namespace Com.Ftdi.J2xx
{
    public sealed class D2xxManager : Java.Lang.Object
    {
        private const int FtdiVendorId = 0x0403;
        private static D2xxManager _instance;
        private List<UsbDevice> _deviceInfoList = new List<UsbDevice>();

        private D2xxManager()
        {
        }

        public class D2xxException : Java.Lang.Exception
        {
            public D2xxException(string message) : base(message) { }
        }

        public static D2xxManager GetInstance(Context context)
        {
            if (context == null) throw new D2xxException("A context is required.");
            return _instance ??= new D2xxManager();
        }

        public bool IsFtDevice(UsbDevice device) => device != null && device.VendorId == FtdiVendorId;

        /// <summary>Lists the FTDI devices now plugged in (the list OpenByIndex indexes); returns their number.</summary>
        public int CreateDeviceInfoList(Context context)
        {
            var usb = (UsbManager)context.ApplicationContext.GetSystemService(Context.UsbService);
            _deviceInfoList = usb.DeviceList.Values.Where(IsFtDevice).OrderBy(d => d.DeviceName, StringComparer.Ordinal).ToList();
            return _deviceInfoList.Count;
        }

        /// <summary>Opens the device at that index of the last device info list; null when it cannot be opened.</summary>
        public FT_Device OpenByIndex(Context context, int index)
        {
            if (index < 0 || index >= _deviceInfoList.Count) return null;
            var device = _deviceInfoList[index];
            var tty = Directory.Exists(device.SysfsPath)
                ? Directory.EnumerateDirectories(device.SysfsPath, "ttyUSB*", SearchOption.AllDirectories).Select(Path.GetFileName).FirstOrDefault()
                : null;
            if (tty == null) return null;
            try
            {
                var stream = new FileStream("/dev/" + tty, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1, FileOptions.None);
                return new FT_Device(device, stream);
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }
    }

    /// <summary>An opened FTDI device: bytes in and out of its serial port.</summary>
    public sealed class FT_Device : Java.Lang.Object
    {
        private readonly FileStream _port;

        internal FT_Device(UsbDevice device, FileStream port)
        {
            UsbDevice = device;
            _port = port;
            IsOpen = true;
        }

        public UsbDevice UsbDevice { get; }

        public bool IsOpen { get; private set; }

        /// <summary>Reads up to length bytes; blocks until some arrive.</summary>
        public int Read(byte[] data, int length) => IsOpen ? _port.Read(data, 0, Math.Min(length, data.Length)) : -1;

        public int Write(byte[] data, int length)
        {
            if (!IsOpen) return -1;
            _port.Write(data, 0, Math.Min(length, data.Length));
            _port.Flush();
            return length;
        }

        public int Write(byte[] data) => Write(data, data.Length);

        public void Close()
        {
            if (!IsOpen) return;
            IsOpen = false;
            _port.Dispose();
        }
    }
}
