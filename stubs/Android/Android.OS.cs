// Stands in for Android.OS: Bundle, Build, the power and vibrator services, SystemClock, binders
// and parcelables, as the device's system answers them.
namespace Android.OS
{
    /// <summary>A key-value bundle, as intents, activities and fragments keep their state in.</summary>
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> map = new();

        public Bundle()
        {
        }

        public Bundle(int capacity)
        {
        }

        public Bundle(Bundle b) => PutAll(b);

        T Read<T>(string key, T defaultValue) => key != null && map.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        public int Size() => map.Count;
        public bool ContainsKey(string key) => map.ContainsKey(key);
        public void PutAll(Bundle bundle)
        {
            foreach (var (k, v) in bundle.map)
                map[k] = v;
        }

        internal void Put(string key, object value) => map[key] = value;

        public void PutString(string key, string value) => map[key] = value;
        public void PutInt(string key, int value) => map[key] = value;
        public void PutLong(string key, long value) => map[key] = value;
        public void PutBoolean(string key, bool value) => map[key] = value;

        public string GetString(string key) => Read<string>(key, null);
        public int GetInt(string key) => Read(key, 0);
        public int GetInt(string key, int defaultValue) => Read(key, defaultValue);
        public long GetLong(string key) => Read(key, 0L);
        public long GetLong(string key, long defaultValue) => Read(key, defaultValue);
        public bool GetBoolean(string key) => Read(key, false);
        public int[] GetIntArray(string key) => Read<int[]>(key, null);
        public Java.Lang.Object GetParcelable(string key) => Read<IParcelable>(key, null) as Java.Lang.Object;
    }

    /// <summary>A value that can travel in a bundle or intent.</summary>
    public interface IParcelable : Android.Runtime.IJavaObject
    {
    }

    public interface IBinder : Android.Runtime.IJavaObject
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33,
        UpsideDownCake = 34,
    }

    /// <summary>The device's build; properties the device does not set read "unknown", as on Android.</summary>
    public static class Build
    {
        public static string Brand => "unknown";
        public static string Manufacturer => "unknown";
        public static string Model => "unknown";

        public static class VERSION
        {
            /// <summary>The app's minimum SDK, which the device runs.</summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)global::Device.Device.MinSdk;
        }
    }

    public static class SystemClock
    {
        public static long ElapsedRealtime() => global::Device.MainLoop.UptimeMillis;
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 1,
    }

    public sealed class PowerManager : Java.Lang.Object
    {
        internal PowerManager()
        {
        }

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new(tag);

        /// <summary>Keeps the device's CPU awake while held; the device never sleeps, so holding is all it does.</summary>
        public sealed class WakeLock(string tag) : Java.Lang.Object
        {
            int count;

            public void Acquire() => Interlocked.Increment(ref count);
            public void Release()
            {
                if (Interlocked.Decrement(ref count) < 0)
                    throw new Java.Lang.RuntimeException("WakeLock under-locked " + tag);
            }
        }
    }

    public sealed class VibrationEffect : Java.Lang.Object
    {
        public const int DefaultAmplitude = -1;

        VibrationEffect(long millis) => Millis = millis;

        internal long Millis { get; }

        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new(milliseconds);
    }

    /// <summary>The device's vibrator: a vibration shows on the device's output.</summary>
    public class Vibrator : Java.Lang.Object
    {
        internal Vibrator()
        {
        }

        public void Vibrate(VibrationEffect vibe) => global::Device.Device.Print($"vibrate: {vibe.Millis} ms");
    }

    public sealed class VibratorManager : Java.Lang.Object
    {
        internal VibratorManager(Vibrator vibrator) => DefaultVibrator = vibrator;

        public Vibrator DefaultVibrator { get; }
    }
}

namespace Android.Hardware
{
    /// <summary>The device has no sensors the app reads; the namespace exists for the app's using.</summary>
    public sealed class SensorManager : Java.Lang.Object
    {
        SensorManager()
        {
        }
    }
}
