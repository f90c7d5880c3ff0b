/*
 * Checks where a launch lands, from the launcher to the first screen, and then the language and
 * legal-text screens. Each test calls TestApp.NouvelAppareil to get a new device folder, with the
 * "langue", "infoslegales" and "login" preferences it needs. It then calls TestApp.Lancer, or
 * Instrumentation.Launch directly, and reads the presenter's current view model, the current
 * activity or the list of shown view models. ChoisirLangue is shared by two tests: it picks a
 * label in the language spinner and presses OK, after which the tests check the stored preference,
 * the UI culture and the next activity.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;
using Acr.UserDialogs;
using Android.App;
using Android.Widget;
using MvvmCross;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters;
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
		public void LaterStartsAreRoutedByThePreferences()
		{
			// With only a language stored, the launch skips the language screen and stops on the
			// legal text, because "infoslegales" is absent.
			TestApp.NouvelAppareil(("langue", "fr"));
			Assert.IsType<TexteLegalViewModel>(TestApp.Lancer());

			// With the legal text already accepted but no login stored, the launch stops on the
			// login screen.
			TestApp.NouvelAppareil(("langue", "fr"), ("infoslegales", true));
			Assert.IsType<LoginViewModel>(TestApp.Lancer());

			// With a stored login, the launch goes past login. The current view model is
			// EndoscopeViewModel, hosted by MainActivity, and MainViewModel is also among the
			// shown view models.
			TestApp.NouvelAppareil(("langue", "fr"), ("infoslegales", true), ("login", "eleveur@telradex.test"));
			Assert.IsType<EndoscopeViewModel>(TestApp.Lancer());
			Assert.IsType<MainActivity>(Instrumentation.Current);
			Assert.Contains("MainViewModel", TestApp.Montres);
		}

		[Fact]
		public void LocalisationActiveeAuPremierDemarragePuisLePremierEcranMontreUneFoisParDemarrage()
		{
			// La localisation coupée : l'application demande de l'activer, l'utilisateur accepte
			TestApp.NouvelAppareil();
			// The device is reset here by hand because TestApp.Lancer would call
			// AndroidDevice.Reset itself and undo GpsEnabled = false.
			Android.OS.AndroidDevice.Reset();
			Android.OS.AndroidDevice.GpsEnabled = false;
			UserDialogs.Reset();
			Instrumentation.Launch(typeof(SplashScreen));
			// The expected list holds exactly these two names in this order, with SetupViewModel
			// before the language screen.
			Assert.Equal(new[] { "SetupViewModel", "LangageViewModel" }, TestApp.Montres);

			// Au démarrage suivant, l'écran de langue n'est montré qu'une fois
			TestApp.Lancer();
			// The expected list is the same two names as after the first launch.
			Assert.Equal(new[] { "SetupViewModel", "LangageViewModel" }, TestApp.Montres);
		}

		[Fact]
		public void UnreadableConfigurationIsReplacedByTheDefaults()
		{
			// The device folder is new, so no preference is set and the launch must end on the
			// language screen.
			var dossier = TestApp.NouvelAppareil();
			var config = Path.Combine(dossier, "files", "configuration.ini");
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			// This content uses " : " as its separator, whereas the defaults written at start-up
			// use " = ", as checked in the next test.
			File.WriteAllText(config, "[Logs]\nLevel : Warn\n");

			Assert.IsType<LangageViewModel>(TestApp.Lancer());
			// The unreadable file has been rewritten with the default configuration, which
			// includes the synchronisation URL.
			Assert.Contains("Url = https://app.service.example/api/v1", File.ReadAllText(config));
		}

		/// <summary>Sur l'écran de langue, la langue touchée dans la liste, puis OK.</summary>
		private static void ChoisirLangue(string libelle)
		{
			// The language screen is looked up among the view models shown so far, and its view
			// comes from its fragment or its activity.
			var vue = TestApp.Vue(TestApp.Ecran<LangageViewModel>());
			var langues = vue.FindViewById<MvxSpinner>(Resource.Id.Langage_Langues);
			// The spinner is expected to list exactly four languages.
			Assert.Equal(4, langues.ChildCount);
			// Single throws unless exactly one row shows this label, so a missing or duplicated
			// label fails the test here.
			langues.SetSelection(Enumerable.Range(0, langues.ChildCount).Single(i => ((TextView)langues.GetChildAt(i)).Text == libelle));
			vue.FindViewById(Resource.Id.Langage_Ok).PerformClick();
		}

		[Fact]
		public async Task NouvelleInstallationDuPremierEcranALEcranPrincipalParSesVues()
		{
			// NouvelAppareil returns the device folder, and the app writes its configuration and
			// logs under its "files" subfolder.
			var fichiers = Path.Combine(TestApp.NouvelAppareil(), "files");
			TestApp.Lancer();
			Assert.IsType<LangageActivity>(Instrumentation.Current);
			Assert.Contains("Level = Warn", File.ReadAllText(Path.Combine(fichiers, "configuration.ini")));
			// The log file name carries today's date, in the yyyy-MM-dd format.
			Assert.True(File.Exists(Path.Combine(fichiers, "Logs", $"TelraDex.{DateTime.Now:yyyy-MM-dd}.log")));
			// The local database is created on first launch, and its info table must hold a single
			// row with version 19.
			Assert.Equal(19, Mvx.IoCProvider.Resolve<TelraDexContext>()._DatabaseInfo.Single().Version);
			ChoisirLangue("Español");
			Assert.Equal("es", Preferences.Get("langue", null));
			Assert.Equal("es", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);

			var legal = TestApp.Vue(TestApp.Ecran<TexteLegalViewModel>());
			Assert.IsType<TexteLegalActivity>(Instrumentation.Current);
			// Pressing OK before ticking the box shows an error toast, keeps the legal screen
			// current and writes no "infoslegales" preference.
			legal.FindViewById(Resource.Id.TexteLegal_Ok).PerformClick();
			Assert.Contains($"[toast] {AppResources.Txtlg_Erreur}", UserDialogs.Shown);
			Assert.IsType<TexteLegalViewModel>(MvxAndroidViewPresenter.Current);
			Assert.False(Preferences.ContainsKey("infoslegales"));
			// Ticking the box and pressing OK again stores the acceptance and moves on to the
			// login activity.
			legal.FindViewById<CheckBox>(Resource.Id.TexteLegal_Accepte).PerformClick();
			legal.FindViewById(Resource.Id.TexteLegal_Ok).PerformClick();
			Assert.True(Preferences.Get("infoslegales", false));

			Assert.IsType<LoginActivity>(Instrumentation.Current);
			// Identifier points the configuration at the test server before logging in, so the
			// login goes through the real login screen.
			await TestApp.Identifier("light@telradex.test", "light2024");
			Assert.Equal("light@telradex.test", Preferences.Get("login", null));
			Assert.IsType<MainActivity>(Instrumentation.Current);
			// After the first login, the main activity shows the endoscope screen, as a later
			// launch with a stored login does in the first test.
			Assert.IsType<EndoscopeViewModel>(MvxAndroidViewPresenter.Current);
		}

		[Fact]
		public void LangueChoisieMeneALaConnexionOuALEcranPrincipalSelonLesPreferences()
		{
			(string, object) legal = ("infoslegales", true), login = ("login", "eleveur@telradex.test");
			// Each case gives a language label, its expected two-letter code, the activity
			// expected after OK, and the preferences stored beforehand. German with only the legal
			// text accepted leads to login, and French with a stored login leads to the main
			// screen.
			foreach (var (libelle, code, suivant, preferences) in new[] { ("Deutsch", "de", typeof(LoginActivity), new[] { legal }), ("Français", "fr", typeof(MainActivity), new[] { legal, login }) })
			{
				TestApp.NouvelAppareil(preferences);
				// No "langue" preference is stored, so each launch shows the language screen,
				// whatever the other preferences.
				TestApp.Lancer();
				ChoisirLangue(libelle);
				Assert.Equal(code, Preferences.Get("langue", null));
				Assert.Equal(code, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
				Assert.IsType(suivant, Instrumentation.Current);
			}
		}
	}
}
