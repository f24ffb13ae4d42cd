/*
 * Finds and connects RFID readers on Android, either over paired Bluetooth or through an FTDI USB
 * device. The constructor sets up the FTDI and USB managers, registers a receiver for USB attach
 * and detach broadcasts, and runs a first USB check. ListAvailableReadersAsync repeats that check
 * and returns the bonded Bluetooth devices plus one null-device entry for USB. PerformConnectAsync
 * turns a chosen entry into a transport. The canAskForPermission flag links these steps: the USB
 * check clears it, and unplugging an FTDI device sets it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading.Tasks;

using Android.App;
using Android.Bluetooth;
using Android.Content;

using Com.Ftdi.J2xx;
using Android.Hardware.Usb;

namespace ObleMex.Rfid.AsciiProtocol.Extensions
{
    public class ReaderConnectionManager : ReaderConnectionManagerBase
    {
        private static readonly string ACTION_USB_PERMISSION = "com.android.example.USB_PERMISSION";

        private Context androidContext;
        private PendingIntent mPermissionIntent;

        private UsbManager usbManager;
        /// <summary>
        /// Static, so every instance shares it and each constructor overwrites it; it stays null
        /// only if GetInstance has never succeeded, and every use except the one in
        /// PerformConnectAsync checks for that.
        /// </summary>
        private static D2xxManager ftdiManager = null;
        /// <summary>
        /// Lets one USB device without permission count as present in a single check; that check
        /// clears it, and a detached FTDI device sets it again.
        /// </summary>
        private bool canAskForPermission = true;

        public ReaderConnectionManager() : this(Application.Context)
        {
        }

        public ReaderConnectionManager(Context context)
        {
            this.androidContext = context;

            // A failure here is swallowed and ftdiManager keeps its previous value, so USB support
            // silently stays off.
            try
            {
                ftdiManager = D2xxManager.GetInstance(this.androidContext);
            }
            catch (D2xxManager.D2xxException)
            {
            }

            this.usbManager = (UsbManager)this.androidContext.ApplicationContext.GetSystemService(Context.UsbService);

            this.mPermissionIntent = PendingIntent.GetBroadcast(this.androidContext, 0, new Intent(ACTION_USB_PERMISSION), 0);
            IntentFilter filter = new IntentFilter();
            filter.AddAction("android.hardware.usb.action.USB_DEVICE_ATTACHED");
            filter.AddAction("android.hardware.usb.action.USB_DEVICE_DETACHED");
            filter.Priority = 500;
            // Attach and detach broadcasts reach UsbAttachDetachOnReceive through the delegate
            // wrapper defined at the end of the class.
            androidContext.ApplicationContext.RegisterReceiver(new BroadcastReceiverDelegate(UsbAttachDetachOnReceive), filter);

            this.CheckForPermittedFTDIUsbDevice();
        }

        private void UsbAttachDetachOnReceive(Context context, Intent intent)
        {
            string action = intent.Action;
            UsbDevice device = (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);

            if (UsbManager.ActionUsbDeviceAttached == action)
            {
            } 
            else if (UsbManager.ActionUsbDeviceDetached == action)
            {
                // ftdiManager is static and stays null if GetInstance threw, so it is tested
                // before use.
                if (ftdiManager != null && ftdiManager.IsFtDevice(device))
                {
                    // Only the USB entry (null Device) is disconnected; a Bluetooth reader stays
                    // connected when an FTDI device is unplugged.
                    NamedReaderDevice connectedDevice = this.ConnectedReader as NamedReaderDevice;
                    if ((connectedDevice != null) && (connectedDevice.Device == null))
                    {
                        this.Disconnect();
                    }
                    this.canAskForPermission = true;
                }
            }
        }

        public override void AddNewReader()
        {
            Intent intent = new Intent();
            intent.SetAction(Android.Provider.Settings.ActionBluetoothSettings);
            intent.SetFlags(ActivityFlags.NewTask);
            this.androidContext.StartActivity(intent);
        }

        /// <summary>
        /// The first device with permission decides the result and ends the loop; a device without
        /// permission counts only while canAskForPermission is set, and that use clears the flag.
        /// Example: with the flag set and devices [A without permission, FTDI; B with permission,
        /// not FTDI], A sets result true, then B sets it back to false and breaks.
        /// </summary>
        private bool CheckForPermittedFTDIUsbDevice()
        {
            bool result = false;

            if (ftdiManager != null && this.usbManager.DeviceList.Count > 0)
            {
                foreach (var device in this.usbManager.DeviceList.Values)
                {
                    if(this.usbManager.HasPermission(device))
                    {
                        result = ftdiManager.IsFtDevice(device);
                        break;
                    }
                    else
                    {
                        if (canAskForPermission)
                        {
                            canAskForPermission = false;
                            result = ftdiManager.IsFtDevice(device);
                        }
                    }
                }
                if (result)
                {
                    // set VID, PID
                    ftdiManager.CreateDeviceInfoList(this.androidContext);
                }
            }

            return result;
        }

        public async override Task<IEnumerable<INamedReader>> ListAvailableReadersAsync()
        {
            try
            {
                bool ftdiUsbDevicePresent = this.CheckForPermittedFTDIUsbDevice();

                // permit other async methods to continue
                return await Task.Run(() => 
                {
                    List<NamedReaderDevice> result = BluetoothAdapter.DefaultAdapter.BondedDevices
                                .Select(x => new NamedReaderDevice(x)).ToList();
                    if (ftdiUsbDevicePresent)
                    {
                        // A single null-device entry stands for USB, however many FTDI devices are
                        // attached.
                        result.Add(new NamedReaderDevice(null));
                    }
                    return result;
                });
            }
            catch (Java.Lang.SecurityException ex)
            {
                throw new InvalidOperationException("Bluetooth Permissions required - Ensure that there is a '<uses-permission android:name=\"android.permission.BLUETOOTH\" />"
                    + " in the AndroidManifest.xml", ex);
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        public override void ShowSettings()
        {
            Intent intent = new Intent("android.bluetooth.adapter.action.REQUEST_ENABLE");
            // SetAction replaces the action given to the constructor, so this opens the same
            // Bluetooth settings screen as AddNewReader.
            intent.SetAction(Android.Provider.Settings.ActionBluetoothSettings);
            intent.SetFlags(ActivityFlags.NewTask);
            this.androidContext.StartActivity(intent);
        }

        protected async override Task<IAsciiSerialTransport> PerformConnectAsync(INamedReader target)
        {
            NamedReaderDevice reader = target as NamedReaderDevice;
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            if (reader == null)
            {
                throw new ArgumentException("target was not supplied from the list of available readers returned by this class");
            }

            IAwareAsciiSerialTransport transport = null;

            if (reader.Device == null)
            {
                await Task.Run(() => 
                { 
                    // The USB path opens the first FTDI device in the list built by
                    // CheckForPermittedFTDIUsbDevice, off the calling thread.
                    var device = ftdiManager.OpenByIndex(this.androidContext, 0);
                    transport = new UsbAsciiSerialTransport(device);
                });
                if (transport == null)
                {
                    throw new Exception("Unable to connect to USB device");
                }
            }
            else
            {
                transport = await BluetoothAsciiSerialTransport.ConnectAsync(reader.Device);
            }

            // When either kind of transport loses its link, Transport_ConnectionLost calls
            // Disconnect.
            transport.ConnectionLost += Transport_ConnectionLost;

            return transport;
        }

        private void Transport_ConnectionLost(object sender, EventArgs e)
        {
            this.Disconnect();
        }

        /// <summary>
        /// Adapts a delegate to Android's BroadcastReceiver so that the constructor can register an
        /// instance method.
        /// </summary>
        private class BroadcastReceiverDelegate : BroadcastReceiver
        {
            Action<Context, Intent> receive;
            public BroadcastReceiverDelegate(Action<Context, Intent> receive)
            {
                this.receive = receive;
            }


            public override void OnReceive(Context context, Intent intent)
            {
                this.receive(context, intent);
            }
        }
    }
}
