// Stand-in for the Java bindings (Mono.Android; the .NET Android workload can't be had here): Java.Lang, IO, Util types.
using System;
using System.IO;

namespace Java.Lang
{
    // Base of every bound Android type. Dispose is a no-op unless a subclass gives it meaning.
    public class Object : Android.Runtime.IJavaObject, IDisposable
    {
        public IntPtr Handle => IntPtr.Zero;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname) => Path = pathname ?? throw new ArgumentNullException(nameof(pathname));

        public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child)) { }

        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child)) { }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path);
        public string Parent => System.IO.Path.GetDirectoryName(AbsolutePath);
        public bool IsDirectory => Directory.Exists(Path);
        public bool IsFile => System.IO.File.Exists(Path);

        public bool Exists() => IsFile || IsDirectory;

        public bool Delete()
        {
            if (IsFile) System.IO.File.Delete(Path);
            else if (IsDirectory) Directory.Delete(Path);
            else return false;
            return true;
        }

        public override string ToString() => Path;
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        public Locale(string language) => Language = language;

        public string Language { get; }
    }
}

namespace Java.Util.Concurrent
{
    public sealed class TimeUnit : Java.Lang.Object
    {
        private readonly long _nanos;

        private TimeUnit(long nanos) => _nanos = nanos;

        public static TimeUnit Milliseconds { get; } = new TimeUnit(1_000_000L);
        public static TimeUnit Seconds { get; } = new TimeUnit(1_000_000_000L);
        public static TimeUnit Minutes { get; } = new TimeUnit(60_000_000_000L);

        public long ToSeconds(long duration) => Convert(duration, Seconds);
        public long ToMinutes(long duration) => Convert(duration, Minutes);

        private long Convert(long duration, TimeUnit to)
            => _nanos >= to._nanos ? duration * (_nanos / to._nanos) : duration / (to._nanos / _nanos);
    }
}

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public static class Extensions
    {
        // No Java peer here: a JavaCast is a plain cast.
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
            => instance == null ? null : (TResult)instance;
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
