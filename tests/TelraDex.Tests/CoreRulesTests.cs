/*
 * Checks two core rules, each in a fresh folder. First, the ini configuration is written with its
 * defaults on first load, read back after a save, and refused once it holds an unknown section.
 * Second, the log level read from that configuration decides which entries reach the daily log
 * file.
 */
using System;
using System.IO;
using MvvmCross.Logging;
using TelraDex.Common.Helpers;
using TelraDex.Core.Configuration;
using TelraDex.Core.Logs;
using Xunit;

namespace TelraDex.Tests
{
	/// <summary>
	/// Règles du cœur sur lesquelles reposent les travaux : configuration.ini et logs.
	/// </summary>
	public class CoreRulesTests
	{
		[Fact]
		public void ConfigurationIsCreatedWithDefaultsThenReadBackAndRejectsUnknownKeys()
		{
			var path = Path.Combine(TestDb.NewFolder(), "configuration.ini");
			var config = new Config(path);
			config.Load();
			Assert.True(File.Exists(path));
			Assert.Equal("Warn", config.Logs.Level);
			Assert.Equal("10.0.0.1", config.Endoscope.IPAddress);

			config.Endoscope.TCPPort = 40100;
			config.Save();
			// SkipMissingDataException set to false makes this load strict, which is why the
			// unknown section appended below makes a later strict load throw.
			var relu = new Config(path) { SkipMissingDataException = false };
			relu.Load();
			Assert.Equal(40100, relu.Endoscope.TCPPort);
			Assert.Equal("https://app.service.example/api/v1", relu.Synchronisation.Url);

			File.AppendAllText(path, Environment.NewLine + "[Inconnu]" + Environment.NewLine + "Cle = 1" + Environment.NewLine);
			Assert.ThrowsAny<Exception>(() => new Config(path) { SkipMissingDataException = false }.Load());
		}

		[Fact]
		public void LogLevelFromConfigurationFiltersTheDailyFile()
		{
			var dossier = TestDb.NewFolder();
			var config = new Config(Path.Combine(dossier, "configuration.ini"));
			config.Load();
			var provider = new MvxTelraDexLoggerProvider(Path.Combine(dossier, "TelraDex"), ".yyyy-MM-dd", ".log");
			var log = provider.GetLogFor<CoreRulesTests>();

			// The level text from the configuration, Warn by default, is parsed by name into
			// MvxLogLevel, so the Info entry is dropped and both Error entries are kept.
			provider.MvxLogLevel = (MvxLogLevel)Enum.Parse(typeof(MvxLogLevel), config.Logs.Level);
			log.Info("information filtrée");
			log.Error("erreur gardée");
			log.Log(MvxLogLevel.Error, () => "réponse {\"id\":1}"); // sans paramètres, comme les extensions de MvvmCross

			// The name joins the prefix, today's date in the pattern given to the provider, and
			// the extension.
			var fichier = Path.Combine(dossier, $"TelraDex.{DateTime.Now:yyyy-MM-dd}.log");
			var contenu = File.ReadAllText(fichier);
			Assert.DoesNotContain("information filtrée", contenu);
			Assert.Contains("erreur gardée", contenu);
			Assert.Contains("réponse {\"id\":1}", contenu);

			// The next entry after the deletion creates the file again.
			LogHelper.Delete(fichier);
			Assert.False(File.Exists(fichier));
			log.Error("après envoi");
			Assert.Contains("après envoi", File.ReadAllText(fichier));
		}
	}
}
