// Stands in for Java.IO (File: a path on the device's file system; file streams over a descriptor)
// and Java.Nio's FileChannel.
namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) => Path = path;

        public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child))
        {
        }

        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child))
        {
        }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path);

        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

        public bool Mkdirs()
        {
            if (Directory.Exists(Path))
                return false;
            Directory.CreateDirectory(Path);
            return true;
        }

        public override string ToString() => Path;
    }

    public class IOException(string message = null) : Java.Lang.Exception(message);

    /// <summary>An open file of the device.</summary>
    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(FileStream stream) => Stream = stream;

        internal FileStream Stream { get; }
    }

    public class FileInputStream : Java.Lang.Object
    {
        public FileInputStream(string name) : this(new FileDescriptor(Open(name, FileMode.Open, FileAccess.Read)))
        {
        }

        public FileInputStream(FileDescriptor fdObj) => Channel = new(fdObj.Stream);

        internal static FileStream Open(string name, FileMode mode, FileAccess access)
        {
            try { return new FileStream(name, mode, access); }
            catch (System.IO.IOException e) { throw new FileNotFoundException(name + ": " + e.Message); }
            catch (UnauthorizedAccessException e) { throw new FileNotFoundException(name + ": " + e.Message); }
        }

        public Java.Nio.Channels.FileChannel Channel { get; }
        public void Close() => Channel.Stream.Dispose();
    }

    public class FileOutputStream : Java.Lang.Object
    {
        public FileOutputStream(FileDescriptor fdObj) => Channel = new(fdObj.Stream);

        public Java.Nio.Channels.FileChannel Channel { get; }
        public void Close() => Channel.Stream.Dispose();
    }

    public class FileNotFoundException(string message = null) : IOException(message);
}

namespace Java.Nio.Channels
{
    public class FileChannel : Java.Lang.Object
    {
        internal FileChannel(FileStream stream) => Stream = stream;

        internal FileStream Stream { get; }

        public long Size() => Stream.Length;

        /// <summary>Copies up to count bytes from position into the target at its position; returns how many.</summary>
        public long TransferTo(long position, long count, FileChannel target)
        {
            var buffer = new byte[Math.Min(count, 81920)];
            // Unlike Java's transferTo, which leaves this channel's position as it was, this stub
            // moves this stream's position to the end of the bytes it read.
            Stream.Position = position;
            int n = Stream.Read(buffer, 0, buffer.Length);
            target.Stream.Write(buffer, 0, n);
            return n;
        }
    }
}
