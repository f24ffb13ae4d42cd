/*
 * Static entry point that initializes the Rg.Plugins.Popup library with the host Android activity
 * and its bundle.
 */
using Android.App;
using Android.OS;
using Rg.Plugins.Popup;

namespace PribeVio.Ignite.Mobile.HID.Android
{
    public static class HIDReaderService
    {
        public static void Initialize(Activity activity, Bundle bundle)
        {
            Popup.Init(activity, bundle);
        }
    }
}
