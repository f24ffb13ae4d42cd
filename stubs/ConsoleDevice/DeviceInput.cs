// Stands in for the phone's own hardware (camera, barcode imager, RFID reader link, NFC antenna) in the
// console host: what a user does to the device is typed on the console (scan, rfid, nfc, photo) and arrives
// here, and the stand-ins of the Android packages that talk to that hardware listen here.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ConsoleDevice
{
    /// <summary>
    /// The device's input hardware as seen from the console. Each Present*/Take* call returns whether some
    /// software on the device was listening, so the console can tell the user that nothing took the input.
    /// All events are raised on the thread that presents the input (the console host's main thread).
    /// </summary>
    public static class DeviceInput
    {
        private static readonly object _gate = new object();
        private static TaskCompletionSource<string> _camera;

        /// <summary>A barcode held in front of the camera or the built-in imager.</summary>
        public static event Action<string> BarcodeScanned;

        /// <summary>An RFID transponder (EPC as hex) read by a connected RFID reader.</summary>
        public static event Action<string> RfidTagRead;

        /// <summary>An NFC tag touched to the antenna: its UID bytes and, if it carries one, an NDEF text.</summary>
        public static event Action<byte[], string> NfcTagPresented;

        /// <summary>Raised when an app opens or closes the camera, so the console can show it.</summary>
        public static event Action CameraStateChanged;

        public static bool PresentBarcode(string barcode) => Raise(BarcodeScanned, barcode);

        public static bool PresentRfidTag(string epc) => Raise(RfidTagRead, epc);

        public static bool PresentNfcTag(byte[] identifier, string ndefText)
        {
            var handlers = NfcTagPresented;
            if (handlers == null) return false;
            handlers(identifier, ndefText);
            return true;
        }

        /// <summary>True while an app waits for the camera's shutter.</summary>
        public static bool IsCameraOpen
        {
            get { lock (_gate) return _camera != null; }
        }

        /// <summary>
        /// Opens the camera: the task ends with the path of the photo the user takes, or null when the user
        /// closes the camera without taking one.
        /// </summary>
        public static Task<string> TakePhotoAsync(CancellationToken cancellationToken = default)
        {
            TaskCompletionSource<string> camera;
            lock (_gate)
            {
                _camera?.TrySetResult(null);
                camera = _camera = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
            if (cancellationToken.CanBeCanceled)
            {
                cancellationToken.Register(() => Close(camera, null));
            }
            CameraStateChanged?.Invoke();
            return camera.Task;
        }

        /// <summary>Takes the photo (an image file on this machine) with the open camera.</summary>
        public static bool PresentPhoto(string path)
        {
            TaskCompletionSource<string> camera;
            lock (_gate) camera = _camera;
            return camera != null && Close(camera, path);
        }

        /// <summary>Closes the open camera without a photo.</summary>
        public static bool CloseCamera()
        {
            TaskCompletionSource<string> camera;
            lock (_gate) camera = _camera;
            return camera != null && Close(camera, null);
        }

        private static bool Close(TaskCompletionSource<string> camera, string path)
        {
            lock (_gate)
            {
                if (_camera == camera) _camera = null;
            }
            bool done = camera.TrySetResult(path);
            if (done) CameraStateChanged?.Invoke();
            return done;
        }

        private static bool Raise(Action<string> handlers, string value)
        {
            if (handlers == null) return false;
            handlers(value);
            return true;
        }
    }
}
