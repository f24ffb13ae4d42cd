// Stands in for Rg.Plugins.Popup.Droid.Renderers.PopupPageRenderer of the Rg.Plugins.Popup package.
using Android.Content;
using Android.Views;
using Rg.Plugins.Popup.Droid.Renderers;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(PopupPage), typeof(PopupPageRenderer))]

namespace Rg.Plugins.Popup.Droid.Renderers
{
    /// <summary>
    /// The native view of a popup page. A touch that lands outside the popup's content is a tap on
    /// the background, which the page may answer by closing.
    /// </summary>
    public class PopupPageRenderer : PageRenderer
    {
        public PopupPageRenderer(Context context) : base(context)
        {
        }

        private PopupPage CurrentElement => Element as PopupPage;

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            var handled = base.DispatchTouchEvent(e);
            if (!handled && e.Action == MotionEventActions.Up)
            {
                CurrentElement?.SendBackgroundClick();
                return true;
            }
            return handled;
        }
    }
}
