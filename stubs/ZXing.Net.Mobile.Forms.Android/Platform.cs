// Stands in for ZXing.Net.Mobile.Forms.Android.Platform of the ZXing.Net.Mobile.Forms package (Android).
namespace ZXing.Net.Mobile.Forms.Android
{
    /// <summary>
    /// Called by the app before Forms.Init so that this assembly, which exports the scanner view's renderer,
    /// is loaded when Xamarin.Forms registers the renderers.
    /// </summary>
    public static class Platform
    {
        public static bool IsInitialized { get; private set; }

        public static void Init()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ZXingScannerViewRenderer).TypeHandle);
            IsInitialized = true;
        }
    }
}
