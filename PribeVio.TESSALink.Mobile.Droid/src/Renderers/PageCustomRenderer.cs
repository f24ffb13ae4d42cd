/*
 * Renderer for ExtendedContentPage that broadcasts a "ViewLoaded" message every time its native
 * view is attached to a window.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.Mobile.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(global::PribeVio.TESSALink.Mobile.Components.ExtendedContentPage), typeof(PageCustomRenderer))]
namespace PribeVio.TESSALink.Mobile.Droid.Renderers
{
    //Renderer used to receive notification of page loads being complete
    public class PageCustomRenderer : PageRenderer
    {
        public PageCustomRenderer(Context context) : base(context)
        {

        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            // The sender is a new plain object, so subscribers must listen with sender type object
            // and cannot tell which page loaded.
            MessagingCenter.Send(new object(), "ViewLoaded");
        }
    }
}
