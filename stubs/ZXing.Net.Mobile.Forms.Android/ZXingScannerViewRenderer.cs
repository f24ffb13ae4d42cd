// Stands in for ZXing.Net.Mobile.Forms.Android.ZXingScannerViewRenderer of the ZXing.Net.Mobile.Forms package (Android).
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Android;
using ZXing.Net.Mobile.Forms;
using ZXing.Net.Mobile.Forms.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ZXingScannerView), typeof(ZXingScannerViewRenderer))]

namespace ZXing.Net.Mobile.Forms.Android
{
    /// <summary>
    /// The scanner view on the device: the camera is opened only with the user's camera permission. When the
    /// view starts scanning without it, the user is asked; if refused, the camera stays closed and the view
    /// stops scanning.
    /// </summary>
    public class ZXingScannerViewRenderer : ViewRenderer<ZXingScannerView, FrameLayout>
    {
        public ZXingScannerViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ZXingScannerView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
                e.OldElement.PropertyChanged -= OnElementPropertyChanged;

            if (e.NewElement != null)
            {
                if (Control == null)
                    SetNativeControl(new FrameLayout(Context));
                e.NewElement.PropertyChanged += OnElementPropertyChanged;
                if (e.NewElement.IsScanning)
                    EnsureCameraPermission(e.NewElement);
            }
        }

        private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var view = sender as ZXingScannerView;
            if (view != null && e.PropertyName == ZXingScannerView.IsScanningProperty.PropertyName && view.IsScanning)
                EnsureCameraPermission(view);
        }

        private async void EnsureCameraPermission(ZXingScannerView view)
        {
            if (!PermissionsHandler.NeedsPermissionRequest(Context))
                return;

            var activity = Context as Activity;
            var granted = activity != null && await PermissionsHandler.RequestPermissionsAsync(activity);
            if (!granted && ReferenceEquals(Element, view))
                view.IsScanning = false;
        }
    }
}
