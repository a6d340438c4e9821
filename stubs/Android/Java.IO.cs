// Stands in for Java.IO.File: a path on the device's file system.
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
}
