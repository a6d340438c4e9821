// Stands in for Java.Interop: the peer interface, JNI references and argument values, and the
// per-class member table of a binding, whose calls ("name.(sig)") go to the device's Java side
// (Device.Jvm) instead of a JVM.
using System.Runtime.InteropServices;
using Device.Jvm;

namespace Java.Interop
{
    public interface IJavaPeerable : IDisposable
    {
    }

    public readonly struct JniObjectReference(IntPtr handle)
    {
        public IntPtr Handle { get; } = handle;
    }

    public sealed class JniType
    {
        internal JniType() => PeerReference = new(Java.Lang.Object.NewHandle());

        /// <summary>The class reference.</summary>
        public JniObjectReference PeerReference { get; }
    }

    /// <summary>One JNI argument (jvalue): a boolean, int, float or object reference.</summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct JniArgumentValue
    {
        [FieldOffset(0)] bool z;
        [FieldOffset(0)] int i;
        [FieldOffset(0)] float f;
        [FieldOffset(0)] IntPtr l;

        public JniArgumentValue(bool value) : this() => z = value;
        public JniArgumentValue(int value) : this() => i = value;
        public JniArgumentValue(float value) : this() => f = value;
        public JniArgumentValue(IntPtr value) : this() => l = value;

        /// <summary>The value as the JNI type code of its parameter says (Z, I, F, L).</summary>
        internal object As(char type) => type switch { 'Z' => z, 'I' => i, 'F' => f, _ => l };
    }

    public class JniPeerMembers
    {
        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            JniPeerTypeName = jniPeerTypeName;
            ManagedPeerType = managedPeerType;
            JniPeerType = new JniType();
            InstanceMethods = new JniInstanceMethods(this);
        }

        public string JniPeerTypeName { get; }
        public Type ManagedPeerType { get; }
        public JniType JniPeerType { get; }
        public JniInstanceMethods InstanceMethods { get; }

        public sealed unsafe class JniInstanceMethods
        {
            readonly JniPeerMembers members;

            internal JniInstanceMethods(JniPeerMembers members) => this.members = members;

            /// <summary>Creates the Java object of the class with the constructor of that signature.</summary>
            public JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters)
                => new(JavaObject.New(members.JniPeerTypeName, Args(constructorSignature, parameters)));

            /// <summary>Binds the new Java object to its managed peer; a view's peer gets the context it was made with.</summary>
            public void FinishCreateInstance(string constructorSignature, IJavaPeerable self, JniArgumentValue* parameters)
            {
                JavaObject.Of(self).Peer = (Java.Lang.Object)self;
                if (self is Android.Views.View view && Args(constructorSignature, parameters).FirstOrDefault() is Android.Content.Context context)
                    view.Context = context;
            }

            public void InvokeNonvirtualVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => Call(encodedMember, self, parameters);
            public bool InvokeNonvirtualBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => (bool)Call(encodedMember, self, parameters);
            public int InvokeNonvirtualInt32Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => (int)Call(encodedMember, self, parameters);
            public float InvokeNonvirtualSingleMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => (float)Call(encodedMember, self, parameters);
            public JniObjectReference InvokeNonvirtualObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
                => new(Call(encodedMember, self, parameters) is Java.Lang.Object o ? o.Handle : IntPtr.Zero);

            static object Call(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters)
                => JavaObject.Of(self).Call(encodedMember, Args(encodedMember, parameters));

            /// <summary>The arguments as the signature's parameter types say; an object argument is its peer.</summary>
            static object[] Args(string signature, JniArgumentValue* parameters)
            {
                var types = new List<char>();
                for (int k = signature.IndexOf('(') + 1; signature[k] != ')'; k++)
                {
                    types.Add(signature[k]);
                    if (signature[k] == 'L')
                        k = signature.IndexOf(';', k);
                }
                return types.Select((t, n) => t == 'L'
                    ? Java.Lang.Object.GetObject<Java.Lang.Object>((IntPtr)parameters[n].As(t), Android.Runtime.JniHandleOwnership.DoNotTransfer)
                    : parameters[n].As(t)).ToArray();
            }
        }
    }

    /// <summary>Maps the Java classes of a binding's packages to their managed types.</summary>
    public static class TypeManager
    {
        static readonly Dictionary<string, Converter<string, Type>> packages = new();

        public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups)
        {
            lock (TypeManager.packages)
                for (int n = 0; n < packages.Length; n++)
                    TypeManager.packages[packages[n]] = lookups[n];
        }

        /// <summary>The managed type name of an entry "java/Name:Managed.Name" (nesting written with '/').</summary>
        public static string LookupTypeMapping(string[] mappings, string javaType)
            => mappings.FirstOrDefault(m => m.StartsWith(javaType + ":", StringComparison.Ordinal))?[(javaType.Length + 1)..].Replace('/', '+');
    }
}
