// Stands in for Xamarin.FormsMaps (the Android set-up) of the Xamarin.Forms.Maps package.
using System;
using Android.App;
using Android.OS;

namespace Xamarin
{
    /// <summary>
    /// Sets up maps on Android: the activity maps are shown in. Map renderers need it.
    /// </summary>
    public static class FormsMaps
    {
        public static Activity Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            Context = activity ?? throw new ArgumentNullException(nameof(activity));
            IsInitialized = true;
        }
    }
}
