/*
 * Remembers the ExtendedContentPage it renders. Each time its native view is attached to a window,
 * it sends a "PageLoaded" message with that page as the sender. Attaching can happen more than
 * once, so subscribers may receive the message repeatedly for the same page.
 */
using Android.Content;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

// Outranks PageCustomRenderer, registered for the same page type: the pages' Appeared event rests on the
// "PageLoaded" message sent here.
[assembly: ExportRenderer(typeof(ExtendedContentPage), typeof(ExtendedContentPageRenderer), Priority = 1)]
namespace PribeVio.TESSALink.Mobile.Droid.Renderers
{
    public class ExtendedContentPageRenderer : PageRenderer
    {
        ExtendedContentPage _extendedContentPage;

        public ExtendedContentPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);

            // Skips element replacement and teardown, so the page stored on the first assignment
            // is kept.
            if (e.OldElement != null || Element == null)
            {
                return;
            }

            if (e.NewElement is ExtendedContentPage)
            {
                _extendedContentPage = (ExtendedContentPage)e.NewElement;
            }
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            // Elements that are not ExtendedContentPage leave the field null, so no message is
            // sent for them.
            if (_extendedContentPage != null)
            {
                MessagingCenter.Send(_extendedContentPage, "PageLoaded");
            }
        }
    }
}
