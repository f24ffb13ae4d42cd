// Stands in for Xamarin.Forms.Maps.Android's MapRenderer and FormsMaps: a Xamarin.Forms map drawn on a Google map
// (its pins become markers, its region the camera). On the console the renderer shows the markers and the open
// info window, and a tap on a row taps that marker or info window.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

namespace Xamarin
{
    public static class FormsMaps
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        /// <summary>Readies maps for the activity; call after Forms.Init or before, once per activity.</summary>
        public static void Init(Activity activity, Bundle bundle)
        {
            Context = activity ?? throw new ArgumentNullException(nameof(activity));
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback, IConsoleRenderer
    {
        private readonly List<(Pin Pin, Marker Marker)> _markers = new List<(Pin, Marker)>();

        public MapRenderer(Context context) : base(context)
        {
        }

        protected GoogleMap NativeMap { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                ((INotifyCollectionChanged)e.OldElement.Pins).CollectionChanged -= OnPinsChanged;
                e.OldElement.PropertyChanged -= OnMapPropertyChanged;
            }
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    if (!FormsMaps.IsInitialized) throw new InvalidOperationException("Call Xamarin.FormsMaps.Init (Activity, Bundle) prior to using Xamarin.Forms.Maps");
                    SetNativeControl(new MapView(Context));
                    Control.GetMapAsync(this);
                }
                ((INotifyCollectionChanged)e.NewElement.Pins).CollectionChanged += OnPinsChanged;
                e.NewElement.PropertyChanged += OnMapPropertyChanged;
                if (NativeMap != null) ResetMarkers();
            }
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap map) => OnMapReady(map);

        /// <summary>The Google map is ready: the pins go on it and the camera shows the map's region.</summary>
        protected virtual void OnMapReady(GoogleMap map)
        {
            NativeMap = map;
            if (Element == null) return;
            ResetMarkers();
            MoveToVisibleRegion();
        }

        /// <summary>The marker for a pin: at its position, titled with its label, with its address as snippet.</summary>
        protected virtual MarkerOptions CreateMarker(Pin pin)
        {
            return new MarkerOptions()
                .SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude))
                .SetTitle(pin.Label)
                .SetSnippet(pin.Address);
        }

        private void OnPinsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (NativeMap != null) ResetMarkers();
        }

        private void OnMapPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Map.VisibleRegion)) MoveToVisibleRegion();
        }

        private void ResetMarkers()
        {
            NativeMap.Clear();
            _markers.Clear();
            foreach (var pin in Element.Pins.ToList())
            {
                _markers.Add((pin, NativeMap.AddMarker(CreateMarker(pin))));
            }
        }

        private void MoveToVisibleRegion()
        {
            var span = Element?.VisibleRegion;
            if (NativeMap == null || span == null) return;
            var halfLat = span.LatitudeDegrees / 2;
            var halfLng = span.LongitudeDegrees / 2;
            var bounds = new LatLngBounds(
                new LatLng(span.Center.Latitude - halfLat, span.Center.Longitude - halfLng),
                new LatLng(span.Center.Latitude + halfLat, span.Center.Longitude + halfLng));
            NativeMap.MoveCamera(CameraUpdateFactory.NewLatLngBounds(bounds, 0));
        }

        IReadOnlyList<string> IConsoleRenderer.ConsoleRows
        {
            get
            {
                if (NativeMap == null) return new[] { "Map (loading)" };
                var rows = new List<string>();
                var bounds = NativeMap.VisibleBounds;
                rows.Add(bounds == null
                    ? "Map"
                    : string.Format(CultureInfo.InvariantCulture, "Map ({0:0.####},{1:0.####}) to ({2:0.####},{3:0.####})",
                        bounds.Southwest.Latitude, bounds.Southwest.Longitude, bounds.Northeast.Latitude, bounds.Northeast.Longitude));
                foreach (var marker in NativeMap.Markers)
                {
                    var icon = marker.IconName != null ? $" [{marker.IconName}]" : string.Empty;
                    rows.Add(string.Format(CultureInfo.InvariantCulture, "marker: {0}{1} ({2:0.#####}, {3:0.#####})", marker.Title, icon, marker.Position.Latitude, marker.Position.Longitude));
                }
                var open = NativeMap.OpenInfoWindowMarker;
                if (open != null)
                {
                    rows.Add("info: " + string.Join(" · ", Texts(NativeMap.GetInfoWindowView(open)).Where(t => t.Length > 0)));
                }
                return rows;
            }
        }

        bool IConsoleRenderer.TapRow(int row)
        {
            if (NativeMap == null || row == 0) return false;
            var markers = NativeMap.Markers;
            if (row - 1 < markers.Count)
            {
                NativeMap.PerformMarkerClick(markers[row - 1]);
                return true;
            }
            if (NativeMap.OpenInfoWindowMarker != null)
            {
                NativeMap.PerformInfoWindowClick(NativeMap.OpenInfoWindowMarker);
                return true;
            }
            return false;
        }

        private static IEnumerable<string> Texts(AView view)
        {
            if (view is global::Android.Widget.TextView text) yield return text.Text ?? string.Empty;
            if (view is global::Android.Views.ViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    foreach (var t in Texts(group.GetChildAt(i))) yield return t;
                }
            }
        }
    }
}
