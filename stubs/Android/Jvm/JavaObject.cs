// The device's Java side: the objects a JVM would hold for the classes of bound Java libraries,
// kept in a table keyed by their JNI handles (apart from Java.Lang.Object's peer table) and
// reached by the "name.(signature)" calls of JniPeerMembers.
namespace Device.Jvm
{
    public abstract class JavaObject
    {
        static readonly Dictionary<IntPtr, JavaObject> objects = new();
        static readonly Dictionary<string, Func<JavaObject>> classes = new()
        {
            ["com/fenlario/colorwheel/ColorWheel"] = () => new ColorWheel(),
            ["com/fenlario/colorwheel/gradientseekbar/GradientSeekBar"] = () => new GradientSeekBar(),
        };

        /// <summary>The values of the object's plain properties (getX/setX), by name.</summary>
        protected readonly Dictionary<string, object> fields = new();

        /// <summary>The managed peer that wraps this object.</summary>
        public Java.Lang.Object Peer { get; internal set; }

        internal static IntPtr New(string className, object[] args)
        {
            if (!classes.TryGetValue(className, out var create))
                throw new TypeLoadException("java.lang.NoClassDefFoundError: " + className);
            var handle = Java.Lang.Object.NewHandle();
            lock (objects)
                objects[handle] = create();
            return handle;
        }

        /// <summary>The Java object behind a peer, or null.</summary>
        public static JavaObject Of(object peer)
        {
            lock (objects)
                return objects.GetValueOrDefault(((Android.Runtime.IJavaObject)peer).Handle);
        }

        /// <summary>Runs a method by its name and JNI signature, e.g. "setRgb.(I)V".</summary>
        protected internal virtual object Call(string member, object[] args)
        {
            int dot = member.IndexOf('.');
            if (member.StartsWith("set") && args.Length == 1 && member.EndsWith(")V"))
            {
                fields[member[3..dot]] = args[0];
                return null;
            }
            if (member.StartsWith("get") && args.Length == 0)
                return fields.TryGetValue(member[3..dot], out var v) ? v : member[^1] switch { 'Z' => false, 'I' => 0, 'F' => 0f, _ => null };
            throw new MissingMethodException("java.lang.NoSuchMethodError: " + GetType().Name + "." + member);
        }
    }

    /// <summary>A Java view: the device's touch on its peer reaches it.</summary>
    public abstract class JavaView : JavaObject
    {
        /// <summary>The Java view behind the peer takes the touch: a finger down or moving at (x, y) in the view's own
        /// pixels; false when no Java view is behind it.</summary>
        public static bool Touch(Android.Views.View view, Android.Views.MotionEvent e)
        {
            if (Of(view) is not JavaView java)
                return false;
            if (e.ActionMasked is Android.Views.MotionEventActions.Down or Android.Views.MotionEventActions.Move)
                java.OnTouch(e.GetX(), e.GetY(), view.Width, view.Height);
            return true;
        }

        protected abstract void OnTouch(float x, float y, int width, int height);
    }
}
