using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;
using Acr.UserDialogs;
using Android.App;
using MvvmCross;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Views.Fragments;
using TelraDex.Core.Services;
using TelraDex.Core.ViewModels;
using TelraDex.Db;
using TelraDex.Droid;
using TelraDex.Droid.Views.Activities;
using TelraDex.Resources;
using Xamarin.Essentials;
using Xunit;

namespace TelraDex.Tests
{
	/// <summary>
	/// Le démarrage de l'application, du lanceur à son premier écran, puis la langue et le texte légal.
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

		[Fact]
		public void LangueEnregistreeAppliqueeEcranSuivantSelonLesPreferences()
		{
			(string, object) legal = ("infoslegales", true), login = ("login", "eleveur@telradex.test");
			foreach (var (code, suivant, preferences) in new[] { ("es", "TexteLegalViewModel", new (string, object)[0]), ("de", "LoginViewModel", new[] { legal }), ("fr", "MainViewModel", new[] { legal, login }) })
			{
				TestApp.NouvelAppareil(preferences);
				var ecran = (LangageViewModel)TestApp.Lancer();
				Assert.Equal(4, ecran.Langues.Count);
				ecran.SelectedLangue = ecran.Langues.Single(o => o.Code == code);
				ecran.OkCommand.Execute();
				Assert.Equal(code, Preferences.Get("langue", null));
				Assert.Equal(code, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
				Assert.Contains(suivant, TestApp.Montres);
			}
		}

		[Fact]
		public async Task TexteLegalRefuseSansLaCocheAccepteMeneALaConnexion()
		{
			TestApp.NouvelAppareil(("langue", "fr"));
			var ecran = (TexteLegalViewModel)TestApp.Lancer();
			await ecran.OkCommand.ExecuteAsync();
			Assert.Contains($"[toast] {AppResources.Txtlg_Erreur}", UserDialogs.Shown);
			Assert.Same(ecran, MvxAndroidViewPresenter.Current);
			Assert.False(Preferences.ContainsKey("infoslegales"));
			ecran.Accepted = true;
			await ecran.OkCommand.ExecuteAsync();
			Assert.True(Preferences.Get("infoslegales", false));
			Assert.IsType<LoginViewModel>(MvxAndroidViewPresenter.Current);
		}
	}
}
