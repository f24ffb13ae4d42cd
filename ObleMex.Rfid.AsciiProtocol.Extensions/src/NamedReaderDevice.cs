/*
 * Wraps a paired Bluetooth device as a listed reader; a null device stands for the single
 * USB-attached reader and gets fixed display text.
 */
using Android.Bluetooth;

namespace ObleMex.Rfid.AsciiProtocol.Extensions
{
    internal class NamedReaderDevice : NamedReader
    {
        public NamedReaderDevice(BluetoothDevice device)
        {
            this.Device = device;
            // PerformConnectAsync takes the USB path whenever Device is null.
            if (Device == null)
            {
                this.DisplayName = "CYNENIA Reader";
                this.DisplayInfoLine = "connected via USB";
            }
            else
            {
                this.DisplayName = this.Device.Name ?? "Not Available";
                this.DisplayInfoLine = this.Device.Address ?? string.Empty;
            }
        }

        public BluetoothDevice Device { get; private set; }
    }
}
