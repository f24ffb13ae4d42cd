// Stands in for the Java.Lang bindings of Mono.Android: the base object of bound Android types and the
// Java exceptions the Android folders catch.
namespace Java.Lang
{
    /// <summary>Base of every bound Android object (what GetSystemService and GetParcelableExtra return).</summary>
    public class Object : System.IDisposable
    {
        public virtual void Dispose()
        {
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception inner) : base(message, inner) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class SecurityException : RuntimeException
    {
        public SecurityException() { }
        public SecurityException(string message) : base(message) { }
    }
}
