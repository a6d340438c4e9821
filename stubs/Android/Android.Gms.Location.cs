// Stands in for Play services' location API (Android.Gms.Location): location settings that are
// met, and geofencing. The device keeps the registered geofences with their PendingIntents
// (Device.Geofences), checks them against each new location of the device and reports an enter
// or exit through them, as Play services does.
using Android.App;
using Android.Content;

namespace Android.Gms.Location
{
    public interface IGeofence
    {
        string RequestId { get; }
    }

    public static class Geofence
    {
        public const int GeofenceTransitionEnter = 1;
        public const int GeofenceTransitionExit = 2;
        public const int GeofenceTransitionDwell = 4;
        public const long GeofenceNeverExpire = -1;
    }

    public sealed class GeofenceBuilder : Java.Lang.Object
    {
        string requestId;
        double latitude, longitude;
        float radius;
        long expiration, created = Environment.TickCount64;
        int transitions;

        public GeofenceBuilder SetRequestId(string requestId) { this.requestId = requestId; return this; }
        public GeofenceBuilder SetCircularRegion(double latitude, double longitude, float radius) { (this.latitude, this.longitude, this.radius) = (latitude, longitude, radius); return this; }
        public GeofenceBuilder SetExpirationDuration(long durationMillis) { expiration = durationMillis; return this; }
        /// <summary>How late a transition may be reported; the device reports at once.</summary>
        public GeofenceBuilder SetNotificationResponsiveness(int notificationResponsivenessMs) => this;
        public GeofenceBuilder SetTransitionTypes(int transitionTypes) { transitions = transitionTypes; return this; }

        public IGeofence Build() => new Region(requestId, latitude, longitude, radius, expiration < 0 ? -1 : created + expiration, transitions);

        /// <summary>A circular geofence; ExpirationTime is in Environment.TickCount64 milliseconds, -1 for never.</summary>
        internal sealed record Region(string RequestId, double Latitude, double Longitude, float Radius, long ExpirationTime, int TransitionTypes) : IGeofence;
    }

    public sealed class GeofencingRequest : Java.Lang.Object
    {
        public const int InitialTriggerEnter = 1;
        public const int InitialTriggerExit = 2;
        public const int InitialTriggerDwell = 4;

        GeofencingRequest()
        {
        }

        public IList<IGeofence> Geofences { get; private init; }
        public int InitialTrigger { get; private init; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly List<IGeofence> geofences = new();
            int initialTrigger = InitialTriggerEnter | InitialTriggerDwell;

            public Builder AddGeofences(IList<IGeofence> geofences) { this.geofences.AddRange(geofences); return this; }
            public Builder SetInitialTrigger(int initialTrigger) { this.initialTrigger = initialTrigger; return this; }
            public GeofencingRequest Build() => new() { Geofences = geofences.ToList(), InitialTrigger = initialTrigger };
        }
    }

    public sealed class GeofencingClient : Java.Lang.Object
    {
        internal GeofencingClient()
        {
        }

        /// <summary>Registers the geofences (replacing those of the same request id) to be reported through the PendingIntent.</summary>
        public Task AddGeofencesAsync(GeofencingRequest geofencingRequest, PendingIntent pendingIntent)
        {
            lock (global::Device.Geofences.Registered)
                foreach (var geofence in geofencingRequest.Geofences)
                    global::Device.Geofences.Registered[geofence.RequestId] = (geofence, pendingIntent);
            global::Device.Geofences.Added(geofencingRequest);
            return Task.CompletedTask;
        }

        public Task RemoveGeofencesAsync(IList<string> geofenceRequestIds)
        {
            lock (global::Device.Geofences.Registered)
                foreach (var id in geofenceRequestIds)
                    if (global::Device.Geofences.Registered.Remove(id))
                        global::Device.Geofences.Inside.Remove(id);
            return Task.CompletedTask;
        }
    }

    /// <summary>A geofence transition as Play services delivers it in the PendingIntent's extras.</summary>
    public sealed class GeofencingEvent : Java.Lang.Object
    {
        internal const string TransitionExtra = "com.google.android.location.intent.extra.transition";
        internal const string ErrorExtra = "gms_error_code";
        internal const string GeofencesExtra = "com.google.android.location.intent.extra.geofence_list";

        GeofencingEvent()
        {
        }

        public int ErrorCode { get; private init; }
        public bool HasError => ErrorCode != -1;
        public int GeofenceTransition { get; private init; }

        /// <summary>The event the intent carries; null when it carries none.</summary>
        public static GeofencingEvent FromIntent(Intent intent)
        {
            int error = intent.GetIntExtra(ErrorExtra, -1), transition = intent.GetIntExtra(TransitionExtra, -1);
            return error == -1 && transition == -1 ? null : new() { ErrorCode = error, GeofenceTransition = transition };
        }
    }

    public sealed class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;
        public const int PriorityBalancedPowerAccuracy = 102;
        public const int PriorityLowPower = 104;
        public const int PriorityNoPower = 105;

        LocationRequest()
        {
        }

        public int Priority { get; private init; }
        public long IntervalMillis { get; private init; }

        public sealed class Builder(int priority, long intervalMillis) : Java.Lang.Object
        {
            public LocationRequest Build() => new() { Priority = priority, IntervalMillis = intervalMillis };
        }
    }

    public sealed class LocationSettingsRequest : Java.Lang.Object
    {
        LocationSettingsRequest()
        {
        }

        public IList<LocationRequest> LocationRequests { get; private init; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly List<LocationRequest> requests = new();

            public Builder AddLocationRequest(LocationRequest request) { requests.Add(request); return this; }
            public LocationSettingsRequest Build() => new() { LocationRequests = requests.ToList() };
        }
    }

    public sealed class LocationSettingsResponse : Java.Lang.Object
    {
        internal LocationSettingsResponse()
        {
        }
    }

    /// <summary>Checks the device's location settings; the device's location is on, so every request is met.</summary>
    public sealed class SettingsClient : Java.Lang.Object
    {
        internal SettingsClient()
        {
        }

        public Task<LocationSettingsResponse> CheckLocationSettingsAsync(LocationSettingsRequest locationSettingsRequest)
            => Task.FromResult(new LocationSettingsResponse());
    }

    public static class LocationServices
    {
        public static GeofencingClient GetGeofencingClient(Context context) => new();

        public static SettingsClient GetSettingsClient(Context context) => new();
    }
}

namespace Device
{
    using Android.Gms.Location;

    /// <summary>The geofences registered with the device's Play services, by request id.</summary>
    public static class Geofences
    {
        internal static readonly Dictionary<string, (IGeofence Geofence, Android.App.PendingIntent PendingIntent)> Registered = new();

        /// <summary>The request ids of the geofences the device is inside of, as of its last location.</summary>
        internal static readonly HashSet<string> Inside = new();

        /// <summary>The request ids of the geofences that have not expired.</summary>
        public static IReadOnlyList<string> Ids
        {
            get
            {
                lock (Registered)
                    return Registered.Where(r => ((GeofenceBuilder.Region)r.Value.Geofence).ExpirationTime is var t && (t < 0 || t > Environment.TickCount64)).Select(r => r.Key).ToList();
            }
        }

        /// <summary>Reports a transition (Geofence.GeofenceTransitionEnter or Exit) of a geofence to its PendingIntent,
        /// as Play services does when the device enters or leaves it; false when no such geofence is registered for it.</summary>
        public static bool Report(string requestId, int transition)
        {
            (IGeofence Geofence, Android.App.PendingIntent PendingIntent) entry;
            lock (Registered)
                if (!Ids.Contains(requestId) || !Registered.TryGetValue(requestId, out entry) || (((GeofenceBuilder.Region)entry.Geofence).TransitionTypes & transition) == 0)
                    return false;
            var intent = new Android.Content.Intent().PutExtra(GeofencingEvent.TransitionExtra, transition).PutExtra(GeofencingEvent.GeofencesExtra, requestId);
            entry.PendingIntent.Send(Android.App.Application.Context, 0, intent);
            return true;
        }

        static bool Contains(IGeofence geofence, Android.Locations.Location l)
        {
            var region = (GeofenceBuilder.Region)geofence;
            var distance = new float[1];
            Android.Locations.Location.DistanceBetween(region.Latitude, region.Longitude, l.Latitude, l.Longitude, distance);
            return distance[0] <= region.Radius;
        }

        /// <summary>New geofences start from where the device is; the request's initial trigger reports being inside (enter) or outside (exit) at once.</summary>
        internal static void Added(GeofencingRequest request)
        {
            var location = Device.Location;
            foreach (var geofence in request.Geofences)
            {
                bool inside;
                lock (Registered)
                {
                    inside = location != null && Contains(geofence, location);
                    if (inside)
                        Inside.Add(geofence.RequestId);
                    else
                        Inside.Remove(geofence.RequestId);
                }
                if (location != null && (request.InitialTrigger & (inside ? GeofencingRequest.InitialTriggerEnter : GeofencingRequest.InitialTriggerExit)) != 0)
                    Report(geofence.RequestId, inside ? Geofence.GeofenceTransitionEnter : Geofence.GeofenceTransitionExit);
            }
        }

        /// <summary>The device is at a new location: each geofence it entered or left since the last one reports the transition.</summary>
        internal static void Moved(Android.Locations.Location location)
        {
            var transitions = new List<(string Id, int Transition)>();
            lock (Registered)
                foreach (var id in Ids)
                {
                    bool inside = Contains(Registered[id].Geofence, location);
                    if (inside == Inside.Contains(id))
                        continue;
                    if (inside)
                        Inside.Add(id);
                    else
                        Inside.Remove(id);
                    transitions.Add((id, inside ? Geofence.GeofenceTransitionEnter : Geofence.GeofenceTransitionExit));
                }
            foreach (var (id, transition) in transitions)
                Report(id, transition);
        }
    }
}
