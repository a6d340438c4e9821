// Stands in for Java.Lang of .NET for Android: Object, the base of every Java peer, and Class.
// There is no JVM here: the device keeps a handle table (handle <-> managed peer) in its place.
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
    public partial class Object : IJavaObject, IJavaPeerable, IDisposable
    {
        static readonly Dictionary<IntPtr, WeakReference<Object>> peers = new();
        static long lastHandle;
        IntPtr handle;

        /// <summary>A peer made in .NET gets a fresh handle, as a Java callable wrapper would.</summary>
        public Object() => SetHandle(NewHandle(), JniHandleOwnership.DoNotTransfer);

        /// <summary>A zero handle stays zero until SetHandle, as a binding's constructor expects.</summary>
        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            if (handle != IntPtr.Zero)
                SetHandle(handle, transfer);
        }

        public IntPtr Handle => handle;

        public virtual JniPeerMembers JniPeerMembers => null;
        protected virtual IntPtr ThresholdClass => IntPtr.Zero;
        protected virtual Type ThresholdType => GetType();

        /// <summary>A handle that no object holds yet.</summary>
        public static IntPtr NewHandle() => (IntPtr)Interlocked.Increment(ref lastHandle);

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            lock (peers)
            {
                if (handle != IntPtr.Zero)
                    peers.Remove(handle);
                handle = value;
                if (value != IntPtr.Zero)
                    peers[value] = new WeakReference<Object>(this);
            }
        }

        /// <summary>The peer registered under the handle, or null.</summary>
        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class
        {
            if (handle == IntPtr.Zero)
                return null;
            lock (peers)
                return peers.TryGetValue(handle, out var peer) && peer.TryGetTarget(out var o) ? o as T : null;
        }

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class
            => GetObject<T>(handle, transfer);

        public Class Class => Class.FromType(GetType());

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) => SetHandle(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
    }

    public sealed class Class : Object
    {
        Class(Type type) => Type = type;

        /// <summary>The managed type the class stands for.</summary>
        public Type Type { get; }
        public string Name => Type.FullName;
        public string SimpleName => Type.Name;

        public static Class FromType(Type type) => new(type);

        public override bool Equals(object obj) => obj is Class c && c.Type == Type;
        public override int GetHashCode() => Type.GetHashCode();
        public override string ToString() => "class " + Name;
    }
}
