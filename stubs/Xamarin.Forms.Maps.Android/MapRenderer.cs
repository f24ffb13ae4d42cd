// Stands in for Xamarin.Forms.Maps.Android.MapRenderer of the Xamarin.Forms.Maps package.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Map), typeof(MapRenderer))]

namespace Xamarin.Forms.Maps.Android
{
    /// <summary>
    /// Draws a <see cref="Map"/> on a Google map: one marker per pin (made by
    /// <see cref="CreateMarker"/>), remade when the pins change, and the camera on the region the
    /// map was moved to. On the console the map shows as its markers, one row each; tapping a row
    /// taps the marker, which opens its info window.
    /// </summary>
    public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback, IConsoleRenderer
    {
        private readonly List<(Marker Marker, Pin Pin)> _markers = new List<(Marker, Pin)>();

        public MapRenderer(Context context) : base(context)
        {
        }

        protected GoogleMap NativeMap { get; private set; }

        public IReadOnlyList<string> ConsoleRows
        {
            get
            {
                var rows = new List<string> { $"[map: {Element?.MapType}, {_markers.Count} marker(s)]" };
                foreach (var (marker, pin) in _markers)
                {
                    var row = $"◆ {marker.Title} ({marker.Position.Latitude.ToString("0.######", CultureInfo.InvariantCulture)}, {marker.Position.Longitude.ToString("0.######", CultureInfo.InvariantCulture)})";
                    if (!string.IsNullOrEmpty(marker.Snippet))
                        row += " " + marker.Snippet.Replace(Environment.NewLine, "; ").Replace("\n", "; ");
                    if (NativeMap?.OpenInfoWindowMarker == marker)
                        row += " [info window open]";
                    rows.Add(row);
                }
                return rows;
            }
        }

        public bool TapRow(int row)
        {
            var index = row - 1;
            if (NativeMap == null || index < 0 || index >= _markers.Count)
                return false;
            NativeMap.PerformMarkerClick(_markers[index].Marker);
            return true;
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap googleMap) => OnMapReady(googleMap);

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                ((INotifyCollectionChanged)e.OldElement.Pins).CollectionChanged -= OnPinsChanged;
                e.OldElement.PropertyChanged -= OnElementPropertyChanged;
            }

            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    // The MapView is used without calling its OnCreate and OnResume here, and the
                    // Bundle given to FormsMaps.Init goes unused; the real renderer passes that
                    // bundle to those lifecycle calls.
                    var mapView = new MapView(Context);
                    SetNativeControl(mapView);
                    mapView.GetMapAsync(this);
                }
                ((INotifyCollectionChanged)e.NewElement.Pins).CollectionChanged += OnPinsChanged;
                e.NewElement.PropertyChanged += OnElementPropertyChanged;
                if (NativeMap != null)
                {
                    AddPins();
                    MoveToVisibleRegion();
                }
            }
        }

        /// <summary>
        /// No camera or marker listeners are set on the map here. The real renderer writes the
        /// shown region back to Map.VisibleRegion after the camera moves, and it raises pin click
        /// events; this stub does neither.
        /// </summary>
        protected virtual void OnMapReady(GoogleMap map)
        {
            NativeMap = map ?? throw new ArgumentNullException(nameof(map));
            AddPins();
            MoveToVisibleRegion();
        }

        protected virtual MarkerOptions CreateMarker(Pin pin)
        {
            var options = new MarkerOptions();
            options.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
            options.SetTitle(pin.Label);
            options.SetSnippet(pin.Address);
            return options;
        }

        private void OnPinsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (NativeMap != null)
                AddPins();
        }

        /// <summary>
        /// Only VisibleRegion changes reach the native map here. The real renderer also applies a
        /// changed MapType and the map's other settings.
        /// </summary>
        private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Map.VisibleRegion))
                MoveToVisibleRegion();
        }

        /// <summary>
        /// Every pin change clears the whole Google map and rebuilds all markers. The real renderer
        /// adds or removes markers only for the pins that changed.
        /// </summary>
        private void AddPins()
        {
            NativeMap.Clear();
            _markers.Clear();
            if (Element == null)
                return;
            foreach (var pin in Element.Pins.ToList())
            {
                var marker = NativeMap.AddMarker(CreateMarker(pin));
                _markers.Add((marker, pin));
            }
        }

        private void MoveToVisibleRegion()
        {
            var span = Element?.VisibleRegion;
            if (span == null || NativeMap == null)
                return;
            var southwest = new LatLng(span.Center.Latitude - span.LatitudeDegrees / 2, span.Center.Longitude - span.LongitudeDegrees / 2);
            var northeast = new LatLng(span.Center.Latitude + span.LatitudeDegrees / 2, span.Center.Longitude + span.LongitudeDegrees / 2);
            NativeMap.MoveCamera(CameraUpdateFactory.NewLatLngBounds(new LatLngBounds(southwest, northeast), 0));
        }
    }
}
