using ZXing.Net.Mobile.Android;

namespace PribeVio.Ignite.Mobile.Barcode.Android
{
    /// <summary>
    /// The Android side of the camera barcode reader (PribeVio.Ignite.Mobile.Barcode.BarcodeReaderService).
    /// </summary>
    public static class BarcodeReaderService
    {
        #region - Methods -

        /// <summary>
        /// Must run before Forms.Init, so the scanner view's Android renderer is registered with the other
        /// renderers.
        /// </summary>
        public static void Initialize()
        {
            ZXing.Net.Mobile.Forms.Android.Platform.Init();
        }

        /// <summary>
        /// Forward the activity's permission callback here, or the scanner's camera permission request never
        /// completes.
        /// </summary>
        public static void OnRequestPermissionResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
            PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        #endregion
    }
}
