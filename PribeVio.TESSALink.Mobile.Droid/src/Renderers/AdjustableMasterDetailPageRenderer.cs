/*
 * Sizes the master-detail flyout drawer as a fraction of the screen width. After the base renderer
 * builds its views, it reads the base class's private flyout layout by reflection. It copies that
 * layout's drawer parameters, sets a new width and left gravity, and assigns them back.
 */
using Android.Views;
using AndroidX.DrawerLayout.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;
using PribeVio.TESSALink.Mobile.Controls;
using System.Reflection;
using PribeVio.TESSALink.Mobile.Droid.Renderers;

[assembly: ExportRenderer(typeof(AdjustableMasterDetailPage), typeof(AdjustableMasterDetailPageRenderer))]
namespace PribeVio.TESSALink.Mobile.Droid.Renderers
{
    public class AdjustableMasterDetailPageRenderer : MasterDetailPageRenderer
    {
        protected override void OnElementChanged(VisualElement oldElement, VisualElement newElement)
        {
            base.OnElementChanged(oldElement, newElement);
            int width = Resources.DisplayMetrics.WidthPixels;

            var drawerLayout = (ViewGroup)this.GetType().BaseType.BaseType.GetField("_flyoutLayout", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this);
            var layoutParams = new DrawerLayout.LayoutParams(drawerLayout.LayoutParameters);

            var masterDetailPage = (AdjustableMasterDetailPage)newElement;
            // The width is the page's ratio times the display width in pixels. For example, a
            // ratio of 0.75 on a 1080 px wide screen gives a drawer 810 px wide.
            layoutParams.Width = (int)(masterDetailPage.DrawerWidthRatio * width);
            layoutParams.Gravity = (int)GravityFlags.Left;
            drawerLayout.LayoutParameters = layoutParams;
        }
    }
}
