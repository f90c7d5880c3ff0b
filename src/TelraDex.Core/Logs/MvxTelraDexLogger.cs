using System;
using TelraDex.Common.Logging;
using MvvmCross.Logging;

namespace TelraDex.Core.Logs
{
    /// <summary>
    /// Adapts the file logger to MvvmCross; both logging interfaces share its level and file.
    /// </summary>
    internal sealed class MvxTelraDexLogger : TelraDexLogger, IMvxLog
    {
        #region Constructeurs

        /// <summary>
        /// Interface log de MvvmCross
        /// </summary>
        /// <param name="logLevel">Niveau de log par défaut</param>
        /// <param name="logFor">Nom de la classe sollicitant l'instanciation</param>
        /// <param name="fullpath">Chemin complet fichier log</param>
        public MvxTelraDexLogger(MvxLogLevel logLevel, string logFor, string fullpath)
            : base(MvxTelraDexLoggerHelper.ToLogLevel(logLevel), logFor, fullpath)
        {
        }

        #endregion

        #region Methodes

        /// <summary>
        /// Tester si le niveau de log est correct
        /// </summary>
        /// <param name="logLevel">Niveau de log à tester</param>
        /// <returns></returns>
        public bool IsLogLevelEnabled(MvxLogLevel logLevel)
        {
            return base.IsEnabled(logLevel.ToLogLevel());
        }

        /// <summary>
        /// Méthode log
        /// </summary>
        /// <param name="logLevel">Niveau de log</param>
        /// <param name="messageFunc">Message</param>
        /// <param name="exception">Exception à afficher si nécessaire</param>
        /// <param name="formatParameters">Paramétres du message</param>
        /// <returns></returns>
        public bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters)
        {
            string message = messageFunc();
            // Placeholders are applied only when parameters are given, so a bare message may keep
            // literal braces.
            if (formatParameters?.Length > 0)
                message = string.Format(message, formatParameters);

            // The text is passed as state with no formatter, so the base writes state.ToString(),
            // which is the message itself.
            Log<string>(logLevel.ToLogLevel(), new Microsoft.Extensions.Logging.EventId(), message, exception, null);

            // Always true, whether or not the level let the line through.
            return true;
        }

        #endregion
    }
}
