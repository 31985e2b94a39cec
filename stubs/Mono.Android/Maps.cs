// Stand-in for Google Maps on the Android host: a map that keeps its markers and camera and
// raises its events when the Device makes a gesture. Nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps
{
    public class CameraUpdate
    {
        internal LatLng Target;
        internal float Zoom;
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => new CameraUpdate { Target = latLng, Zoom = zoom };
    }

    public class Projection
    {
        public VisibleRegion VisibleRegion { get; internal set; }
    }

    public class GoogleMap
    {
        public class MarkerClickEventArgs : EventArgs { public Marker Marker { get; internal set; } public bool Handled { get; set; } }
        public class InfoWindowClickEventArgs : EventArgs { public Marker Marker { get; internal set; } }
        public class CameraChangeEventArgs : EventArgs { public CameraPosition Position { get; internal set; } }
        public class MapLongClickEventArgs : EventArgs { public LatLng Point { get; internal set; } }

        /// <summary>The size of the map on the screen, in pixels, from which the visible region follows.</summary>
        const int WidthPx = 360, HeightPx = 640;
        int nextId;

        public readonly List<Marker> Markers = new List<Marker>();
        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2);
        public bool TrafficEnabled { get; set; }

        /// <summary>
        /// When a tap's MarkerClick is not handled, Google Maps centres the camera and opens the
        /// info window; this stub does neither.
        /// </summary>
        public event EventHandler<MarkerClickEventArgs> MarkerClick;
        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;
        public event EventHandler<CameraChangeEventArgs> CameraChange;
        public event EventHandler<MapLongClickEventArgs> MapLongClick;

        /// <summary>Degrees shown across the map at the camera's zoom (256 pixels show 360 degrees at zoom 0).</summary>
        public Projection Projection
        {
            get
            {
                // Only FarLeft is set, from a fixed 360x640 px map with no Mercator stretch,
                // unlike Google Maps; at zoom 10 on 0,0 that is 360/262144 ≈ 0.00137° a pixel,
                // giving FarLeft ≈ 0.44,-0.25.
                double degreesPerPx = 360.0 / (256 * Math.Pow(2, CameraPosition.Zoom));
                var t = CameraPosition.Target;
                return new Projection { VisibleRegion = new VisibleRegion(new LatLng(t.Latitude + degreesPerPx * HeightPx / 2, t.Longitude - degreesPerPx * WidthPx / 2)) };
            }
        }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, "m" + nextId++, options);
            Markers.Add(marker);
            return marker;
        }

        public void MoveCamera(CameraUpdate update)
        {
            CameraPosition = new CameraPosition(update.Target, update.Zoom);
            CameraChange?.Invoke(this, new CameraChangeEventArgs { Position = CameraPosition });
        }

        // The user's gestures, made by the Device.
        public void TapMarker(Marker marker) => MarkerClick?.Invoke(this, new MarkerClickEventArgs { Marker = marker });
        public void TapInfoWindow(Marker marker) => InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs { Marker = marker });
    }

    public class MapView : Android.Views.View
    {
        public GoogleMap Map { get; } = new GoogleMap();
        public MapView(Android.Content.Context context) : base(context) { }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng
    {
        public double Latitude { get; }
        public double Longitude { get; }
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public override string ToString() => Latitude + "," + Longitude;
    }

    public class CameraPosition
    {
        public LatLng Target { get; }
        public float Zoom { get; }
        public CameraPosition(LatLng target, float zoom) { Target = target; Zoom = zoom; }
    }

    public class VisibleRegion
    {
        public LatLng FarLeft { get; }
        public VisibleRegion(LatLng farLeft) { FarLeft = farLeft; }
    }

    public class BitmapDescriptor
    {
        public int ResourceId { get; internal set; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor { ResourceId = resourceId };
    }

    public class MarkerOptions
    {
        internal LatLng Position;
        internal string Title, Snippet;
        internal BitmapDescriptor Icon;
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
    }

    public class Marker
    {
        readonly GoogleMap map;
        public string Id { get; }
        public LatLng Position { get; }
        public string Title { get; }
        public string Snippet { get; }
        public BitmapDescriptor Icon { get; }
        public bool IsInfoWindowShown { get; private set; }

        internal Marker(GoogleMap map, string id, MarkerOptions options)
        {
            this.map = map; Id = id; Position = options.Position; Title = options.Title; Snippet = options.Snippet; Icon = options.Icon;
        }

        /// <summary>
        /// Other markers stay marked as showing their info windows; Google Maps shows one info
        /// window at a time.
        /// </summary>
        public void ShowInfoWindow() { IsInfoWindowShown = true; }
        public void Remove() { map.Markers.Remove(this); }
    }
}
