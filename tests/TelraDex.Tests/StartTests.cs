using System;
using System.IO;
using System.Linq;
using Android.App;
using MvvmCross;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views.Fragments;
using TelraDex.Core.Services;
using TelraDex.Core.ViewModels;
using TelraDex.Db;
using TelraDex.Droid;
using TelraDex.Droid.Views.Activities;
using Xunit;

namespace TelraDex.Tests
{
	/// <summary>
	/// Le démarrage de l'application, du lanceur à son premier écran.
	/// </summary>
	public class StartTests
	{
		[Fact]
		public void FirstStartCreatesConfigurationLogAndDatabaseThenShowsLangage()
		{
			var dossier = TestApp.NouvelAppareil();

			var ecran = TestApp.Lancer();

			Assert.IsType<LangageViewModel>(ecran);
			var fichiers = Path.Combine(dossier, "files");
			Assert.Contains("Level = Warn", File.ReadAllText(Path.Combine(fichiers, "configuration.ini")));
			Assert.Equal("Warn", Mvx.IoCProvider.Resolve<ContextService>().Configuration.Logs.Level);
			Assert.True(File.Exists(Path.Combine(fichiers, "Logs", $"TelraDex.{DateTime.Now:yyyy-MM-dd}.log")));
			Assert.Equal(19, Mvx.IoCProvider.Resolve<TelraDexContext>()._DatabaseInfo.Single().Version);
		}

		[Fact]
		public void LaterStartsAreRoutedByThePreferences()
		{
			TestApp.NouvelAppareil(("langue", "fr"));
			Assert.IsType<TexteLegalViewModel>(TestApp.Lancer());

			TestApp.NouvelAppareil(("langue", "fr"), ("infoslegales", true));
			Assert.IsType<LoginViewModel>(TestApp.Lancer());

			TestApp.NouvelAppareil(("langue", "fr"), ("infoslegales", true), ("login", "eleveur@telradex.test"));
			Assert.IsType<EndoscopeViewModel>(TestApp.Lancer());
			Assert.IsType<MainActivity>(Instrumentation.Current);
			Assert.Contains("MainViewModel", TestApp.Montres);
		}

		[Fact]
		public void UnreadableConfigurationIsReplacedByTheDefaults()
		{
			var dossier = TestApp.NouvelAppareil();
			var config = Path.Combine(dossier, "files", "configuration.ini");
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			File.WriteAllText(config, "[Logs]\nLevel : Warn\n");

			Assert.IsType<LangageViewModel>(TestApp.Lancer());
			Assert.Contains("Url = https://app.service.example/api/v1", File.ReadAllText(config));
		}

		[Fact]
		public void ALayoutBindingAPropertyItsViewModelLacksFailsNamingLayoutAndPath()
		{
			TestApp.NouvelAppareil();
			var langage = TestApp.Lancer();

			var error = Assert.Throws<InvalidOperationException>(() => new MvxFragment { ViewModel = langage }.BindingInflate(Resource.Layout.about_fragment, null));

			Assert.Contains("about_fragment", error.Message);
			Assert.Contains("LangageViewModel has no property Libelle", error.Message);
		}
	}
}
