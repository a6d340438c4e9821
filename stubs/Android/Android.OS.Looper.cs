// Stands in for Android.OS.Looper and Handler: the main looper is the device's main thread
// (Device.MainLoop); a handler posts to it, at once or after a delay.
namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        Looper()
        {
        }

        public static Looper MainLooper { get; } = new();

        /// <summary>The looper of the calling thread: the main looper on the main thread, else none.</summary>
        public static Looper MyLooper() => global::Device.Device.Main.IsCurrent ? MainLooper : null;

        public bool IsCurrentThread => global::Device.Device.Main.IsCurrent;
    }

    public class Handler : Java.Lang.Object
    {
        public Handler() : this(Looper.MyLooper() ?? throw new InvalidOperationException("Can't create handler inside thread that has not called Looper.prepare()"))
        {
        }

        public Handler(Looper looper) => Looper = looper;

        public Looper Looper { get; }

        public bool Post(Action action)
        {
            global::Device.Device.Main.Post(action, 0, this);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            global::Device.Device.Main.Post(action, delayMillis, this);
            return true;
        }

        public void RemoveCallbacks(Action action) => global::Device.Device.Main.Remove(action, this);

        /// <summary>Drops every callback this handler posted (the token is always null here).</summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) => global::Device.Device.Main.Remove(null, this);
    }
}
