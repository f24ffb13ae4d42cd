/*
 * Hides the soft keyboard for the focused window, then clears focus across the window's view tree.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views.InputMethods;

using PribeVio.Ignite.Mobile.Services;
using Xamarin.Forms;

namespace PribeVio.Ignite.Mobile.Android.Services
{
    public class KeyboardService : IKeyboardService
    {
        public void Hide()
        {
            Context context = Forms.Context;

            // Acts only when Forms.Context is an Activity and an input method manager is returned.
            // Otherwise nothing happens.
            if (context.GetSystemService(Context.InputMethodService) is InputMethodManager inputMethodManager && context is Activity activity)
            {
                IBinder token = activity.CurrentFocus?.WindowToken;
                inputMethodManager.HideSoftInputFromWindow(token, HideSoftInputFlags.None);

                activity.Window.DecorView.ClearFocus();
            }
        }
    }
}
