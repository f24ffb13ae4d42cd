/*
 * Popup page renderer that catches any exception thrown while a touch event is dispatched. It
 * reports the event as not handled by returning false, so the exception does not propagate.
 */
using System;
using Android.Content;
using Android.Views;
using Rg.Plugins.Popup.Droid.Renderers;

namespace PribeVio.TESSALink.Mobile.Droid.Renderers
{
    public class CustomPopupPageRenderer : PopupPageRenderer
    {
        public CustomPopupPageRenderer(Context context) : base(context)
        {
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            try
            {
                return base.DispatchTouchEvent(e);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
