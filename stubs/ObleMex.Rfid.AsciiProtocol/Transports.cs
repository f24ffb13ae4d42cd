// Stands in for the Android serial transports of the ObleMex RFID reader SDK (Bluetooth SPP and FTDI USB).
using System;
using System.Threading.Tasks;
using Android.Bluetooth;
using Com.Ftdi.J2xx;

namespace ObleMex.Rfid.AsciiProtocol
{
    /// <summary>
    /// A reader plugged in over USB through its FTDI serial chip.
    /// </summary>
    public class UsbAsciiSerialTransport : AsciiSerialTransportBase
    {
        private readonly FT_Device _device;

        public UsbAsciiSerialTransport(FT_Device device)
        {
            _device = device ?? throw new ArgumentNullException(nameof(device));
            if (!_device.IsOpen)
                throw new InvalidOperationException("The USB device is not open.");
            Start("USB reader");
        }

        protected override int ReadBytes(byte[] buffer) => _device.Read(buffer, buffer.Length);

        protected override void WriteBytes(byte[] bytes)
        {
            if (_device.Write(bytes, bytes.Length) < 0)
                throw new System.IO.IOException("The USB device is closed.");
        }

        protected override void CloseLink() => _device.Close();
    }

    /// <summary>
    /// A reader paired over Bluetooth, reached through its serial port profile. The console device's
    /// pairings are its console RFID readers, so the link leads to one of those.
    /// </summary>
    public class BluetoothAsciiSerialTransport : AsciiSerialTransportBase
    {
        private readonly ConsoleReaderLink _link;

        private BluetoothAsciiSerialTransport(ConsoleReaderLink link)
        {
            _link = link;
            Start("Bluetooth reader " + link.Address);
        }

        public static Task<BluetoothAsciiSerialTransport> ConnectAsync(BluetoothDevice device)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            return Task.Run(() => new BluetoothAsciiSerialTransport(new ConsoleReaderLink(device.Name, device.Address)));
        }

        protected override int ReadBytes(byte[] buffer) => _link.Read(buffer);

        protected override void WriteBytes(byte[] bytes) => _link.Write(bytes);

        protected override void CloseLink() => _link.Close();
    }
}
