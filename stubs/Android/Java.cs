// Stand-in for the Java bindings (Mono.Android; the .NET Android workload can't be had here): Java.Lang, IO, Util types.
using System;

namespace Java.Lang
{
    // Base of every bound Android type. Dispose is a no-op (no Java peer here).
    public class Object : Android.Runtime.IJavaObject, IDisposable
    {
        public void Dispose() { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname) => AbsolutePath = System.IO.Path.GetFullPath(pathname);

        public string AbsolutePath { get; }
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        public Locale(string language) { }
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
