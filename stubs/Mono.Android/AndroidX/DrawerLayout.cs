// Stands in for the AndroidX DrawerLayout binding (Xamarin.AndroidX.DrawerLayout): the layout holding a
// flyout drawer and its layout parameters.
using Android.Content;
using Android.Views;

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
                if (source is LayoutParams drawer) Gravity = drawer.Gravity;
            }

            /// <summary>The edge the drawer slides from (GravityFlags).</summary>
            public int Gravity { get; set; }
        }
    }
}
