// Stands in for the Google Play services maps binding (Android.Gms.Maps, Xamarin.GooglePlayServices.Maps): the
// map a map renderer draws on, its camera and its markers with their info windows.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Views;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(LatLngBounds bounds, int padding)
        {
            Bounds = bounds;
            Padding = padding;
        }

        internal LatLngBounds Bounds { get; }

        internal int Padding { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding)
            => new CameraUpdate(bounds ?? throw new ArgumentNullException(nameof(bounds)), padding);
    }

    /// <summary>The map: its markers, the area the camera shows, and the marker whose info window is open.</summary>
    public sealed class GoogleMap : Java.Lang.Object
    {
        private readonly List<Marker> _markers = new List<Marker>();
        private IInfoWindowAdapter _infoWindowAdapter;
        private int _nextId;

        public interface IInfoWindowAdapter
        {
            View GetInfoContents(Marker marker);
            View GetInfoWindow(Marker marker);
        }

        public class InfoWindowClickEventArgs : EventArgs
        {
            public InfoWindowClickEventArgs(Marker marker)
            {
                Marker = marker;
            }

            public Marker Marker { get; }
        }

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(Marker marker)
            {
                Marker = marker;
            }

            public Marker Marker { get; }

            public bool Handled { get; set; }
        }

        internal GoogleMap(Context context)
        {
            Context = context;
        }

        internal Context Context { get; }

        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;

        public event EventHandler<MarkerClickEventArgs> MarkerClick;

        /// <summary>The area the camera shows: the bounds of the last camera move, or null before any.</summary>
        public LatLngBounds VisibleBounds { get; private set; }

        public IReadOnlyList<Marker> Markers => _markers.ToArray();

        public Marker OpenInfoWindowMarker { get; private set; }

        /// <summary>Adds a marker; an icon that names no drawable of the app cannot be decoded, as on Android.</summary>
        public Marker AddMarker(MarkerOptions options)
        {
            if (options.Icon != null && Android.Runtime.AppResources.GetName(options.Icon.ResourceId, "drawable") == null)
            {
                throw new Java.Lang.RuntimeException($"Failed to decode image. The provided image must be a Bitmap (resource id 0x{options.Icon.ResourceId:x}).");
            }
            var marker = new Marker(this, "m" + _nextId++, options);
            _markers.Add(marker);
            return marker;
        }

        public void Clear()
        {
            _markers.Clear();
            OpenInfoWindowMarker = null;
        }

        public void MoveCamera(CameraUpdate update)
        {
            // Only the requested bounds are kept: the padding is ignored, and the view's size and
            // aspect ratio play no part. The real map applies the padding in pixels and shows a
            // region fitted to the view, so its visible bounds usually differ from the requested
            // ones.
            VisibleBounds = update.Bounds;
        }

        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter)
        {
            _infoWindowAdapter = adapter;
        }

        /// <summary>
        /// The view of a marker's info window: the adapter's whole window, else its contents, else the default
        /// window showing the marker's title and snippet.
        /// </summary>
        public View GetInfoWindowView(Marker marker)
        {
            // Content from GetInfoContents is returned bare. The real map places that content
            // inside the default window frame, and only a GetInfoWindow result replaces the whole
            // window.
            var view = _infoWindowAdapter?.GetInfoWindow(marker) ?? _infoWindowAdapter?.GetInfoContents(marker);
            if (view != null) return view;
            var layout = new Android.Widget.LinearLayout(Context);
            layout.AddView(new Android.Widget.TextView(Context) { Text = marker.Title ?? string.Empty });
            if (!string.IsNullOrEmpty(marker.Snippet)) layout.AddView(new Android.Widget.TextView(Context) { Text = marker.Snippet });
            return layout;
        }

        /// <summary>A tap on a marker: the click listeners first; unless one handles it, the info window opens.</summary>
        public void PerformMarkerClick(Marker marker)
        {
            var args = new MarkerClickEventArgs(marker);
            MarkerClick?.Invoke(this, args);
            // An unhandled tap only opens the info window here. On the real map, the default
            // behaviour also moves the camera to centre on the marker.
            if (!args.Handled) marker.ShowInfoWindow();
        }

        public void PerformInfoWindowClick(Marker marker) => InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(marker));

        internal void SetOpenInfoWindow(Marker marker) => OpenInfoWindowMarker = marker;
    }

    /// <summary>The view a map lives in; the map is handed over asynchronously, as Google Play services does.</summary>
    public class MapView : Android.Widget.FrameLayout
    {
        private GoogleMap _map;

        public MapView(Context context) : base(context)
        {
        }

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            _map ??= new GoogleMap(Context);
            var looper = Android.OS.Looper.MyLooper() ?? Android.OS.Looper.MainLooper;
            new Android.OS.Handler(looper).Post(() => callback.OnMapReady(_map));
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = Math.Max(-90, Math.Min(90, latitude));
            // Longitudes wrap into [-180, 180).
            Longitude = -180 <= longitude && longitude < 180 ? longitude : ((longitude - 180) % 360 + 360) % 360 - 180;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString() => $"lat/lng: ({Latitude},{Longitude})";
    }

    public sealed class LatLngBounds : Java.Lang.Object
    {
        public LatLngBounds(LatLng southwest, LatLng northeast)
        {
            // Any pair of corners is accepted here. The real LatLngBounds throws when the southern
            // latitude lies north of the northern one.
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; }

        public LatLng Northeast { get; }

        public sealed class Builder : Java.Lang.Object
        {
            private double _south = double.PositiveInfinity, _north = double.NegativeInfinity, _west = double.NaN, _east = double.NaN;

            public Builder Include(LatLng point)
            {
                _south = Math.Min(_south, point.Latitude);
                _north = Math.Max(_north, point.Latitude);
                if (double.IsNaN(_west))
                {
                    _west = _east = point.Longitude;
                }
                else if (!Contains(point.Longitude))
                {
                    // Grow towards whichever side needs the smaller extension, as the real builder does.
                    if (Mod360(_west - point.Longitude) < Mod360(point.Longitude - _east)) _west = point.Longitude;
                    else _east = point.Longitude;
                }
                return this;
            }

            public LatLngBounds Build()
            {
                if (double.IsNaN(_west)) throw new Java.Lang.RuntimeException("no included points");
                return new LatLngBounds(new LatLng(_south, _west), new LatLng(_north, _east));
            }

            private bool Contains(double lng) => _west <= _east ? _west <= lng && lng <= _east : _west <= lng || lng <= _east;

            private static double Mod360(double d) => ((d % 360) + 360) % 360;
        }
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(int resourceId)
        {
            ResourceId = resourceId;
        }

        internal int ResourceId { get; }
    }

    public static class BitmapDescriptorFactory
    {
        /// <summary>An icon from an image resource of the app (decoded when a marker uses it).</summary>
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor(resourceId);
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }

        public string Title { get; private set; }

        public string Snippet { get; private set; }

        public BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetPosition(LatLng position)
        {
            Position = position;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions SetSnippet(string snippet)
        {
            Snippet = snippet;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor icon)
        {
            Icon = icon;
            return this;
        }
    }

    public sealed class Marker : Java.Lang.Object
    {
        private readonly GoogleMap _map;

        internal Marker(GoogleMap map, string id, MarkerOptions options)
        {
            _map = map;
            Id = id;
            Position = options.Position ?? throw new ArgumentException("Position of a marker must be set.");
            Title = options.Title;
            Snippet = options.Snippet;
            IconResourceId = options.Icon?.ResourceId ?? 0;
        }

        public string Id { get; }

        public LatLng Position { get; set; }

        public string Title { get; set; }

        public string Snippet { get; set; }

        internal int IconResourceId { get; }

        /// <summary>The drawable name of the marker's icon, or null for the default pin.</summary>
        public string IconName => IconResourceId == 0 ? null : Android.Runtime.AppResources.GetName(IconResourceId, "drawable");

        public void ShowInfoWindow() => _map.SetOpenInfoWindow(this);

        public void HideInfoWindow()
        {
            if (_map.OpenInfoWindowMarker == this) _map.SetOpenInfoWindow(null);
        }
    }
}
