// Stand-in for MvvmCross (not served by any registry here): logging abstractions and a console log provider.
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
        bool IsLogLevelEnabled(MvxLogLevel logLevel);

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

    // Default provider of the setup: writes "[Level] Name: message" lines to the console.
    public class MvxConsoleLogProvider : IMvxLogProvider
    {
        public MvxLogLevel MinimumLevel { get; set; } = MvxLogLevel.Trace;

        public IMvxLog GetLogFor<T>() => GetLogFor(typeof(T));

        public IMvxLog GetLogFor(Type type) => new ConsoleLog(this, type?.Name ?? "Log");

        private sealed class ConsoleLog : IMvxLog
        {
            private readonly MvxConsoleLogProvider _provider;
            private readonly string _name;

            public ConsoleLog(MvxConsoleLogProvider provider, string name)
            {
                _provider = provider;
                _name = name;
            }

            public bool IsLogLevelEnabled(MvxLogLevel logLevel) => logLevel >= _provider.MinimumLevel;

            public bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters)
            {
                if (messageFunc == null) return IsLogLevelEnabled(logLevel);
                if (!IsLogLevelEnabled(logLevel)) return false;
                var message = messageFunc();
                if (formatParameters != null && formatParameters.Length > 0)
                {
                    try { message = string.Format(message, formatParameters); }
                    catch (FormatException) { }
                }
                Console.WriteLine($"[{logLevel}] {_name}: {message}" + (exception != null ? Environment.NewLine + exception : ""));
                return true;
            }
        }
    }
}
