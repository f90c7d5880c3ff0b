/*
 * Hands out loggers for both MvvmCross and Microsoft logging, each writing to basePath + current
 * date formatted with datePattern + extension, so loggers created on different days write to
 * different files. The date is read only when a logger is created, so a logger keeps its file past
 * midnight. Weak references to the created loggers let a change of MvxLogLevel reach those still
 * alive without keeping them from collection.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using MvvmCross.Logging;

namespace TelraDex.Core.Logs
{
    /// <summary>
    /// Fournit les loggers MvvmCross et Microsoft de l'application : un fichier de log par jour.
    /// </summary>
    public sealed class MvxTelraDexLoggerProvider : IMvxLogProvider, ILoggerProvider
    {
        #region Champs

        private readonly string basePath;
        private readonly string datePattern;
        private readonly string extension;
        /// <summary>
        /// Dead entries are pruned in creerLogger each time a new logger is made.
        /// </summary>
        private readonly List<WeakReference<MvxTelraDexLogger>> loggers = new List<WeakReference<MvxTelraDexLogger>>();
        /// <summary>
        /// Warn until changed; loggers created before a change get their level updated by the
        /// setter.
        /// </summary>
        private MvxLogLevel mvxLogLevel = MvxLogLevel.Warn;

        #endregion

        #region Propriétés

        /// <summary>
        /// Niveau de log, appliqué aussi aux loggers déjà créés.
        /// </summary>
        public MvxLogLevel MvxLogLevel
        {
            get => mvxLogLevel;
            set
            {
                mvxLogLevel = value;
                lock (loggers)
                {
                    foreach (var reference in loggers)
                    {
                        if (reference.TryGetTarget(out MvxTelraDexLogger logger))
                            logger.Level = value.ToLogLevel();
                    }
                }
            }
        }

        #endregion

        #region Constructeurs

        public MvxTelraDexLoggerProvider(string basePath, string datePattern = ".yyyy-MM-dd", string extension = ".log")
        {
            this.basePath = basePath;
            this.datePattern = datePattern;
            this.extension = extension;
        }

        #endregion

        #region Méthodes

        public IMvxLog GetLogFor<T>()
        {
            return GetLogFor(typeof(T));
        }

        /// <summary>
        /// Category is the short type name without namespace, so same-named types in different
        /// namespaces share one.
        /// </summary>
        public IMvxLog GetLogFor(Type type)
        {
            return creerLogger(type.Name);
        }

        public ILogger CreateLogger(string categoryName)
        {
            return creerLogger(categoryName);
        }

        public void Dispose()
        {
        }

        private MvxTelraDexLogger creerLogger(string logFor)
        {
            // With the default pattern and extension the file is basePath followed by
            // ".YYYY-MM-DD.log" for the current day.
            var logger = new MvxTelraDexLogger(MvxLogLevel, logFor, basePath + DateTime.Now.ToString(datePattern) + extension);
            lock (loggers)
            {
                loggers.RemoveAll(o => !o.TryGetTarget(out _));
                loggers.Add(new WeakReference<MvxTelraDexLogger>(logger));
            }
            return logger;
        }

        #endregion
    }
}
