/*
 * Draws a CustomMap with Google Maps, giving markers custom icons and a custom info popup. For
 * each pin, CreateMarker finds the matching CustomMapMarker in the map's ItemsSource by label and
 * exact coordinates, then sets its drawable icon. It also widens a shared bounds builder and moves
 * the camera so every pin created so far is in view. Once the map is ready, this renderer becomes
 * the map's info-window adapter. GetInfoContents then uses the same lookup to fill a popup layout
 * with the marker title and the pin's address.
 */
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using PribeVio.TESSALink.Mobile.Controls;
using PribeVio.TESSALink.Mobile.Droid.Renderers;
using System;
using System.Linq;
using Xamarin.Forms.Maps.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(global::PribeVio.TESSALink.Mobile.Controls.CustomMap), typeof(CustomMapRenderer))]
namespace PribeVio.TESSALink.Mobile.Droid.Renderers
{
    public class CustomMapRenderer : MapRenderer, GoogleMap.IInfoWindowAdapter
    {
        /// <summary>
        /// Collects every pin position passed to CreateMarker for as long as this renderer lives.
        /// It is never reset, so the bounds only grow.
        /// </summary>
        LatLngBounds.Builder _builder;
        public CustomMapRenderer(Context context) : base(context)
        {
            _builder = new LatLngBounds.Builder();
        }

        public View GetInfoContents(Marker marker)
        {
            // If no inflater is available, the method returns null, and Google Maps then draws its
            // default info contents.
            var inflater = Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
            if (inflater != null)
            {
                Android.Views.View view;

                var customPin = GetCustomPin(marker);
                // Markers without a matching CustomMapMarker also fall back to the default
                // contents.
                if (customPin == null)
                {
                    return null;
                }

                view = inflater.Inflate(Resource.Layout.map_info_popup, null);
                var titleView = view.FindViewById<TextView>(Resource.Id.InfoTitle);
                var subtitleView = view.FindViewById<TextView>(Resource.Id.InfoSubtitle);
                // The null checks let the popup layout leave out either text view without
                // throwing.
                if (titleView != null)
                {
                    titleView.Text = marker.Title;
                }
                if (subtitleView != null)
                {
                    subtitleView.Text = customPin.Address;
                }

                return view;
            }

            return null;
        }


        protected override MarkerOptions CreateMarker(Xamarin.Forms.Maps.Pin pin)
        {
            var markers = new MarkerOptions();
            markers.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
            markers.SetTitle(pin.Label);
            if (Element != null)
            {
                var customMap = this.Element as PribeVio.TESSALink.Mobile.Controls.CustomMap;
                // The lookup runs only when the map has pins and ItemsSource is an
                // ObservableCollection of Pin. In any other case the marker keeps the default
                // icon.
                if (customMap != null && customMap.Pins != null && customMap.Pins.Any())
                {
                    var data = customMap.ItemsSource as System.Collections.ObjectModel.ObservableCollection<Xamarin.Forms.Maps.Pin>;
                    if (data != null)
                    {
                        // A match needs the same label and exactly equal latitude and longitude.
                        // If several pins match, the first one wins.
                        var markerIcon = data.FirstOrDefault(x => pin.Label == x.Label && pin.Position.Latitude == x.Position.Latitude && pin.Position.Longitude == x.Position.Longitude) as PribeVio.TESSALink.Mobile.Controls.CustomMapMarker;
                        // The icon name is lower-cased and looked up as a drawable in the app
                        // package. For example, "PinRed" resolves to the drawable named pinred.
                        if (markerIcon != null)
                            markers.SetIcon(BitmapDescriptorFactory.FromResource(Resources.GetIdentifier(markerIcon.ImageSource.ToLower(), "drawable", Context.PackageName)));
                    }
                }
            }

            _builder.Include(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
            // The camera moves on every marker, so after the last one the view fits all pins with
            // 20 px of padding.
            var center = CameraUpdateFactory.NewLatLngBounds(_builder.Build(), 20);
            this.NativeMap.MoveCamera(center);

            return markers;
        }

        /// <summary>
        /// Returning null keeps the default window frame, and Google Maps fills it with the view
        /// from GetInfoContents.
        /// </summary>
        public View GetInfoWindow(Marker marker)
        {
            return null;
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // This handler is attached in OnMapReady, so it is detached from the old map when
                // the element is replaced.
                NativeMap.InfoWindowClick -= NativeMap_InfoWindowClick;
            }
        }

        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);
            NativeMap.InfoWindowClick += NativeMap_InfoWindowClick;
            // Without this registration, GetInfoContents would never be called and the popup would
            // use the default contents.
            this.NativeMap.SetInfoWindowAdapter(this);
        }

        private void NativeMap_InfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
        }

        /// <summary>
        /// Uses the marker's Title and Position in place of the pin's Label and Position, so it
        /// matches the same pins CreateMarker matched. Returns null when nothing matches.
        /// </summary>
        PribeVio.TESSALink.Mobile.Controls.CustomMapMarker GetCustomPin(Marker annotation)
        {
            if (Element != null)
            {
                var customMap = this.Element as PribeVio.TESSALink.Mobile.Controls.CustomMap;

                if (customMap != null && customMap.Pins != null && customMap.Pins.Any())
                {
                    var data = customMap.ItemsSource as System.Collections.ObjectModel.ObservableCollection<Xamarin.Forms.Maps.Pin>;
                    if (data != null)
                    {
                        var markerIcon = data.FirstOrDefault(x => annotation.Title == x.Label && annotation.Position.Latitude == x.Position.Latitude && annotation.Position.Longitude == x.Position.Longitude) as PribeVio.TESSALink.Mobile.Controls.CustomMapMarker;
                        if (markerIcon != null)
                            return markerIcon;
                    }
                }
            }

            return null;
        }
    }
}
