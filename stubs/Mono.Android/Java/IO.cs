// Stands in for the Java.IO bindings of Mono.Android: files on the device's storage.
using System.IO;

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    /// <summary>A path on the device's file system (here: this machine's).</summary>
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        /// <summary>Gives everyone read access, as java.io.File.setReadable(true, false) does.</summary>
        public bool SetReadable(bool readable)
        {
            if (!System.IO.File.Exists(Path) && !Directory.Exists(Path)) return false;
            if (System.OperatingSystem.IsWindows()) return true;
            var mode = System.IO.File.GetUnixFileMode(Path);
            const UnixFileMode read = UnixFileMode.UserRead | UnixFileMode.GroupRead | UnixFileMode.OtherRead;
            System.IO.File.SetUnixFileMode(Path, readable ? mode | read : mode & ~read);
            return true;
        }

        public override string ToString() => Path;
    }
}
