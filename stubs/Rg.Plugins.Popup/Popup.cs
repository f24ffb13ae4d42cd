// Stands in for Rg.Plugins.Popup.Popup (the Android set-up) of the Rg.Plugins.Popup package.
using System;
using Android.Content;
using Android.OS;

namespace Rg.Plugins.Popup
{
    /// <summary>
    /// Sets up popups on Android: the context popups are shown in.
    /// </summary>
    public static class Popup
    {
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(Context context, Bundle bundle)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
            IsInitialized = true;
        }

        internal static void EnsureInitialized()
        {
            if (!IsInitialized)
                throw new InvalidOperationException("You MUST call Rg.Plugins.Popup.Popup.Init(); prior to using it.");
        }
    }
}
