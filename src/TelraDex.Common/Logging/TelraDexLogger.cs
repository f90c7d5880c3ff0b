/*
 * Writes timestamped log lines to files, filtered by level, with one StreamWriter per full file
 * path kept in a static map that every logger instance shares. The constructor opens or reuses the
 * writer for its path, Log formats a line and appends it, and Fermer closes and forgets a path so
 * the next write reopens that file in append mode. Every read or change of the map and every write
 * goes through a lock on that map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Logging;

namespace TelraDex.Common.Logging
{
	/// <summary>
	/// Logger écrivant dans un fichier, filtré par niveau. Les loggers d'un même fichier partagent son flux.
	/// </summary>
	public class TelraDexLogger : ILogger
	{
		#region Fields

		/// <summary>
		/// Keyed by Path.GetFullPath, so different relative spellings of one file share one writer.
		/// </summary>
		private static readonly Dictionary<string, StreamWriter> fichiers = new Dictionary<string, StreamWriter>();

		private readonly string logFor;
		private readonly string fullpath;

		#endregion

		#region Properties

		public LogLevel Level { get; set; }

		#endregion

		#region Constructors

		public TelraDexLogger(LogLevel level, string logFor, string fullpath)
		{
			Level = level;
			this.logFor = logFor;
			this.fullpath = fullpath;

			lock (fichiers)
			{
				ouvrir();
			}
		}

		#endregion

		#region Methods

		public IDisposable BeginScope<TState>(TState state)
		{
			return null;
		}

		public bool IsEnabled(LogLevel logLevel)
		{
			// None is never written; e.g. Level Warning lets Error through and drops Information.
			return logLevel != LogLevel.None && logLevel >= Level;
		}

		public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
		{
			if (!IsEnabled(logLevel))
				return;

			string message = formatter != null ? formatter(state, exception) : state?.ToString();
			string ligne = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{logLevel}] {logFor} : {message}";
			if (exception != null)
				ligne += Environment.NewLine + exception;

			lock (fichiers)
			{
				ouvrir().WriteLine(ligne);
			}
		}

		internal static void Fermer(string path)
		{
			lock (fichiers)
			{
				if (fichiers.Remove(Path.GetFullPath(path), out StreamWriter writer))
					writer.Dispose();
			}
		}

		private StreamWriter ouvrir()
		{
			string path = Path.GetFullPath(fullpath);
			if (!fichiers.TryGetValue(path, out StreamWriter writer))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				// Append keeps earlier content; ReadWrite and Delete sharing let other readers
				// open the file and let it be deleted while this writer holds it.
				var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
				writer = new StreamWriter(stream) { AutoFlush = true };
				fichiers[path] = writer;
			}
			return writer;
		}

		#endregion
	}
}
