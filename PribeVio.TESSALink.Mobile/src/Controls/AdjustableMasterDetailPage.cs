using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Controls
{
    /// <summary>
    /// Master-detail page whose menu drawer takes DrawerWidthRatio of the screen width (the
    /// Android renderer sizes the drawer from it).
    /// </summary>
    public class AdjustableMasterDetailPage : MasterDetailPage
    {
        public static readonly BindableProperty DrawerWidthRatioProperty = BindableProperty.Create(nameof(DrawerWidthRatio), typeof(double), typeof(AdjustableMasterDetailPage), 0.8d);

        public double DrawerWidthRatio
        {
            get => (double)GetValue(DrawerWidthRatioProperty);
            set => SetValue(DrawerWidthRatioProperty, value);
        }
    }
}
