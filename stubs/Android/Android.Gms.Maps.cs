// Stands in for the Maps SDK (Android.Gms.Maps): a map fragment whose GoogleMap keeps its camera,
// padding, style, markers and circles. Nothing is drawn; the visible region follows from the
// camera and the map's size (the screen's while it has no frame) in Web Mercator, and the device
// taps, clicks markers and drags them through the map's own events.
using System.Text.Json;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    [Android.Runtime.Register("com/google/android/gms/maps/SupportMapFragment")]
    public class SupportMapFragment : AndroidX.Fragment.App.Fragment
    {
        GoogleMap map;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => new MapView(inflater.Context) { Fragment = this };

        /// <summary>The map, once GetMapAsync made it.</summary>
        internal GoogleMap Map => map;

        /// <summary>Hands the map to the callback on the main thread, once this fragment's map exists.</summary>
        public void GetMapAsync(IOnMapReadyCallback callback) => global::Device.Device.Main.Post(() => callback.OnMapReady(map ??= new GoogleMap(this)));
    }

    [Android.Runtime.Register("com/google/android/gms/maps/MapView")]
    public class MapView : FrameLayout
    {
        public MapView(Context context) : base(context)
        {
        }

        /// <summary>The fragment that shows this view's map.</summary>
        internal SupportMapFragment Fragment { get; init; }
    }

    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(LatLng target, float zoom) => (Target, Zoom) = (target, zoom);

        internal LatLng Target { get; }
        internal float Zoom { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => new(latLng, zoom);
    }

    public sealed class Projection : Java.Lang.Object
    {
        internal Projection(VisibleRegion visibleRegion) => VisibleRegion = visibleRegion;

        public VisibleRegion VisibleRegion { get; }
    }

    public sealed class GoogleMap : Java.Lang.Object
    {
        readonly AndroidX.Fragment.App.Fragment fragment;
        LatLng target = new(0, 0);
        float zoom;
        int padLeft, padTop, padRight, padBottom;

        internal GoogleMap(AndroidX.Fragment.App.Fragment fragment) => this.fragment = fragment;

        internal List<Marker> Markers { get; } = new();
        internal List<Circle> Circles { get; } = new();
        internal MapStyleOptions MapStyle { get; private set; }

        public event EventHandler<MapClickEventArgs> MapClick;
        /// <summary>
        /// Nothing else follows a marker click here; the Maps SDK moves the camera to the marker
        /// and opens its info window unless a handler consumes the click.
        /// </summary>
        public event EventHandler<MarkerClickEventArgs> MarkerClick;
        public event EventHandler<MarkerDragEventArgs> MarkerDrag;

        public void MoveCamera(CameraUpdate update) => (target, zoom) = (update.Target, Math.Clamp(update.Zoom, 2, 21));

        public void SetPadding(int left, int top, int right, int bottom) => (padLeft, padTop, padRight, padBottom) = (left, top, right, bottom);

        /// <summary>Sets the style (null: the default one); false when its JSON does not parse.</summary>
        public bool SetMapStyle(MapStyleOptions style)
        {
            try
            {
                if (style != null)
                    JsonDocument.Parse(style.Json).Dispose();
            }
            catch (JsonException)
            {
                return false;
            }
            MapStyle = style;
            return true;
        }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(options);
            Markers.Add(marker);
            return marker;
        }

        public Circle AddCircle(CircleOptions options)
        {
            var circle = new Circle(options);
            Circles.Add(circle);
            return circle;
        }

        /// <summary>The region the camera shows in the map's size less its padding.</summary>
        public Projection Projection
        {
            get
            {
                var metrics = Android.App.Application.Context.Resources.DisplayMetrics;
                var view = fragment.View;
                int width = view?.Width > 0 ? view.Width : metrics.WidthPixels, height = view?.Height > 0 ? view.Height : metrics.HeightPixels;
                double world = 256 * Math.Pow(2, zoom) * metrics.Density;
                double cx = (target.Longitude + 180) / 360 * world + (padLeft - padRight) / 2.0;
                double sin = Math.Sin(target.Latitude * Math.PI / 180);
                double cy = (0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI)) * world + (padTop - padBottom) / 2.0;
                double w = Math.Max(0, width - padLeft - padRight) / 2.0, h = Math.Max(0, height - padTop - padBottom) / 2.0;
                LatLng At(double x, double y) => new(Math.Atan(Math.Sinh(Math.PI * (1 - 2 * y / world))) * 180 / Math.PI, x / world * 360 - 180);
                var (nearLeft, nearRight, farLeft, farRight) = (At(cx - w, cy + h), At(cx + w, cy + h), At(cx - w, cy - h), At(cx + w, cy - h));
                return new(new VisibleRegion(nearLeft, nearRight, farLeft, farRight, new LatLngBounds(nearLeft, farRight)));
            }
        }

        /// <summary>The user taps the map at a place.</summary>
        public void Click(LatLng point) => MapClick?.Invoke(this, new MapClickEventArgs(point));

        /// <summary>The user taps a marker.</summary>
        public void ClickMarker(Marker marker) => MarkerClick?.Invoke(this, new MarkerClickEventArgs(marker));

        /// <summary>The user drags a draggable marker to a place.</summary>
        public void DragMarker(Marker marker, LatLng position)
        {
            if (!marker.IsDraggable)
                return;
            marker.Position = position;
            // Only this one event is raised here; the Maps SDK raises drag start, drag and drag
            // end.
            MarkerDrag?.Invoke(this, new MarkerDragEventArgs(marker));
        }

        public sealed class MapClickEventArgs(LatLng point) : EventArgs
        {
            public LatLng Point { get; } = point;
        }

        public sealed class MarkerClickEventArgs(Marker marker) : EventArgs
        {
            public Marker Marker { get; } = marker;
        }

        public sealed class MarkerDragEventArgs(Marker marker) : EventArgs
        {
            public Marker Marker { get; } = marker;
        }
    }
}

namespace Android.Gms.Maps.Model
{
    /// <summary>A place; latitude is clamped to [-90, 90] and longitude wrapped to [-180, 180).</summary>
    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = Math.Clamp(latitude, -90, 90);
            Longitude = longitude is >= -180 and < 180 ? longitude : ((longitude - 180) % 360 + 360) % 360 - 180;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override bool Equals(object obj) => obj is LatLng o && o.Latitude == Latitude && o.Longitude == Longitude;
        public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);
        public override string ToString() => FormattableString.Invariant($"lat/lng: ({Latitude},{Longitude})");
    }

    public sealed class LatLngBounds(LatLng southwest, LatLng northeast) : Java.Lang.Object
    {
        public LatLng Southwest { get; } = southwest;
        public LatLng Northeast { get; } = northeast;

        public LatLng Center => new((Southwest.Latitude + Northeast.Latitude) / 2,
            (Southwest.Longitude + Northeast.Longitude + (Southwest.Longitude <= Northeast.Longitude ? 0 : 360)) / 2);
    }

    public sealed class VisibleRegion(LatLng nearLeft, LatLng nearRight, LatLng farLeft, LatLng farRight, LatLngBounds latLngBounds) : Java.Lang.Object
    {
        public LatLng NearLeft { get; } = nearLeft;
        public LatLng NearRight { get; } = nearRight;
        public LatLng FarLeft { get; } = farLeft;
        public LatLng FarRight { get; } = farRight;
        public LatLngBounds LatLngBounds { get; } = latLngBounds;
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(Bitmap bitmap) => Bitmap = bitmap;

        internal Bitmap Bitmap { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBitmap(Bitmap image) => new(image);
    }

    public sealed class MapStyleOptions : Java.Lang.Object
    {
        public MapStyleOptions(string json) => Json = json;

        internal string Json { get; }

        /// <summary>The style in a raw resource (a JSON file).</summary>
        public static MapStyleOptions LoadRawResourceStyle(Context context, int resourceId)
            => new(File.ReadAllText(global::Device.Device.Resources.FilePath(resourceId) ?? throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + resourceId.ToString("x"))));
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        internal LatLng position;
        internal bool draggable;
        internal float zIndex;
        internal BitmapDescriptor icon;

        public MarkerOptions SetPosition(LatLng latlng) { position = latlng; return this; }
        public MarkerOptions Draggable(bool draggable) { this.draggable = draggable; return this; }
        public MarkerOptions InvokeZIndex(float zIndex) { this.zIndex = zIndex; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor iconDescriptor) { icon = iconDescriptor; return this; }
    }

    public sealed class Marker : Java.Lang.Object
    {
        internal Marker(MarkerOptions o) => (Position, IsDraggable, ZIndex, Icon) = (o.position, o.draggable, o.zIndex, o.icon);

        public LatLng Position { get; set; }
        public bool IsDraggable { get; set; }
        public float ZIndex { get; set; }
        internal BitmapDescriptor Icon { get; }
    }

    public sealed class CircleOptions : Java.Lang.Object
    {
        internal LatLng center;
        internal double radius;
        internal int fillColor, strokeColor = unchecked((int)0xFF000000);
        internal float strokeWidth = 10;

        public CircleOptions InvokeCenter(LatLng center) { this.center = center; return this; }
        public CircleOptions InvokeRadius(double radius) { this.radius = radius; return this; }
        public CircleOptions InvokeFillColor(int color) { fillColor = color; return this; }
        public CircleOptions InvokeStrokeColor(int color) { strokeColor = color; return this; }
        public CircleOptions InvokeStrokeWidth(float width) { strokeWidth = width; return this; }
    }

    public sealed class Circle : Java.Lang.Object
    {
        internal Circle(CircleOptions o) => (Center, Radius, FillColor, StrokeColor, StrokeWidth) = (o.center, o.radius, o.fillColor, o.strokeColor, o.strokeWidth);

        public LatLng Center { get; set; }
        public double Radius { get; set; }
        public int FillColor { get; set; }
        public int StrokeColor { get; set; }
        public float StrokeWidth { get; set; }
    }
}
