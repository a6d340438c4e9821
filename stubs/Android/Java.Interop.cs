// Stands in for Java.Interop: the peer interface and the per-class member table of a binding.
namespace Java.Interop
{
    public interface IJavaPeerable : IDisposable
    {
    }

    public class JniPeerMembers
    {
        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            JniPeerTypeName = jniPeerTypeName;
            ManagedPeerType = managedPeerType;
        }

        public string JniPeerTypeName { get; }
        public Type ManagedPeerType { get; }
    }
}
