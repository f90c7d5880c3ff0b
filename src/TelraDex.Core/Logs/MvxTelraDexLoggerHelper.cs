/*
 * Translates log levels between MvvmCross and Microsoft.Extensions.Logging in both directions.
 * Trace through Fatal map one-to-one and round-trip unchanged; the two directions differ only for
 * values outside that set.
 */
using MvvmCross.Logging;

namespace TelraDex.Core.Logs
{
    public static class MvxTelraDexLoggerHelper
    {
        /// <summary>
        /// Info becomes Information and Fatal becomes Critical; the other names match directly.
        /// </summary>
        public static Microsoft.Extensions.Logging.LogLevel ToLogLevel( this MvxLogLevel mvxLogLevel )
        {
            switch( mvxLogLevel )
            {
                case MvxLogLevel.Trace:
                {
                    return Microsoft.Extensions.Logging.LogLevel.Trace;
                }
                case MvxLogLevel.Debug:
                {
                    return Microsoft.Extensions.Logging.LogLevel.Debug;
                }
                case MvxLogLevel.Info:
                {
                    return Microsoft.Extensions.Logging.LogLevel.Information;
                }
                case MvxLogLevel.Warn:
                {
                    return Microsoft.Extensions.Logging.LogLevel.Warning;
                }
                case MvxLogLevel.Error:
                {
                    return Microsoft.Extensions.Logging.LogLevel.Error;
                }
                case MvxLogLevel.Fatal:
                {
                    return Microsoft.Extensions.Logging.LogLevel.Critical;
                }
                // An MvxLogLevel outside the six named ones maps to None, the Microsoft level that
                // disables logging.
                default:
                {
                    return Microsoft.Extensions.Logging.LogLevel.None;
                }
            }
        }

        public static MvxLogLevel ToMvxLogLevel( this Microsoft.Extensions.Logging.LogLevel mvxLogLevel )
        {
            switch( mvxLogLevel )
            {
                case Microsoft.Extensions.Logging.LogLevel.Trace:
                {
                    return MvxLogLevel.Trace;
                }
                case Microsoft.Extensions.Logging.LogLevel.Debug:
                {
                    return MvxLogLevel.Debug;
                }
                case Microsoft.Extensions.Logging.LogLevel.Information:
                {
                    return MvxLogLevel.Info;
                }
                case Microsoft.Extensions.Logging.LogLevel.Warning:
                {
                    return MvxLogLevel.Warn;
                }
                case Microsoft.Extensions.Logging.LogLevel.Error:
                {
                    return MvxLogLevel.Error;
                }
                case Microsoft.Extensions.Logging.LogLevel.Critical:
                {
                    return MvxLogLevel.Fatal;
                }
                // LogLevel.None and any unlisted value fall back to Warn, so converting None to
                // MvvmCross and back gives Warning, not None.
                default:
                {
                    return MvxLogLevel.Warn;
                }
            }
        }
    }
}
