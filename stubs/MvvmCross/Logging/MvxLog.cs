// Stand-in for MvvmCross (not served by any registry here): logging abstractions (the app's setup gives the provider).
using System;

namespace MvvmCross.Logging
{
    public enum MvxLogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    // The helpers Debug/Info/Error are default interface members rather than MvxLogExtensions extension methods:
    // SaisieIAViewModel calls Log.Error(...) without importing MvvmCross.Logging, and other callers import
    // MvvmCross.Logging but not MvvmCross, so no namespace for an extension class would serve them all.
    // They pass null format parameters when none are given, so a message holding braces is not formatted.
    public interface IMvxLog
    {
        bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters);

        void Debug(string message) => Log(MvxLogLevel.Debug, () => message, null, null);
        void Debug(Exception exception, string message, params object[] args) => Log(MvxLogLevel.Debug, () => message, exception, Args(args));
        void Info(string message) => Log(MvxLogLevel.Info, () => message, null, null);
        void Error(string message, params object[] args) => Log(MvxLogLevel.Error, () => message, null, Args(args));
        void Error(Exception exception, string message, params object[] args) => Log(MvxLogLevel.Error, () => message, exception, Args(args));

        private static object[] Args(object[] args) => args == null || args.Length == 0 ? null : args;
    }

    public interface IMvxLogProvider
    {
        IMvxLog GetLogFor<T>();
        IMvxLog GetLogFor(Type type);
    }
}
