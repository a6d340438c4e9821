// Stands in for Android.Locations: the device's location (set by the user, Device.SetLocation),
// its GPS and network providers, and the listeners that get its updates.
using Android.OS;
using Android.Runtime;

namespace Android.Locations
{
    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2,
    }

    public interface ILocationListener : IJavaObject
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras);
    }

    public class Location(string provider) : Java.Lang.Object, IParcelable
    {
        public string Provider => provider;
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Accuracy { get; set; }

        /// <summary>The great-circle distance in metres (on the mean earth radius) into results[0].</summary>
        public static void DistanceBetween(double startLatitude, double startLongitude, double endLatitude, double endLongitude, float[] results)
        {
            double Rad(double d) => d * Math.PI / 180;
            var h = Math.Pow(Math.Sin(Rad(endLatitude - startLatitude) / 2), 2)
                + Math.Cos(Rad(startLatitude)) * Math.Cos(Rad(endLatitude)) * Math.Pow(Math.Sin(Rad(endLongitude - startLongitude) / 2), 2);
            results[0] = (float)(2 * 6371009 * Math.Asin(Math.Min(1, Math.Sqrt(h))));
        }
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        internal readonly List<ILocationListener> listeners = new();

        internal LocationManager()
        {
        }

        static void CheckPermission()
        {
            if (global::Device.Device.CheckPermission(Manifest.Permission.AccessFineLocation) != Content.PM.Permission.Granted)
                throw new Java.Lang.SecurityException("uid does not have android.permission.ACCESS_FINE_LOCATION.");
        }

        public IList<string> GetProviders(bool enabledOnly) => enabledOnly && !global::Device.Device.LocationEnabled ? [] : [GpsProvider, NetworkProvider];

        public bool IsProviderEnabled(string provider) => global::Device.Device.LocationEnabled && provider is GpsProvider or NetworkProvider;

        public Location GetLastKnownLocation(string provider)
        {
            CheckPermission();
            return global::Device.Device.Location is { } l && IsProviderEnabled(provider)
                ? new Location(provider) { Latitude = l.Latitude, Longitude = l.Longitude, Accuracy = l.Accuracy } : null;
        }

        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
        {
            CheckPermission();
            lock (listeners)
                if (!listeners.Contains(listener))
                    listeners.Add(listener);
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (listeners)
                listeners.Remove(listener);
        }
    }
}
