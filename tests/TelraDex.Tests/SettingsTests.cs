/*
 * Runs the Android app through the TestApp harness as a user would. Each test starts it signed in,
 * either through Connecter or by presetting a device with preferences and launching it. The tests
 * then open screens from the side menu, find their views by resource id and click them. They check
 * what ends up in preferences, view visibility, toasts, console output, the configuration file and
 * the current activity. Menu and Tiroir look their screen up again on every call, so they always
 * read the views currently shown.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.Core.View;
using AndroidX.DrawerLayout.Widget;
using MvvmCross;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Platforms.Android.Presenters;
using TelraDex.Core.Services;
using TelraDex.Core.ViewModels;
using TelraDex.Droid;
using TelraDex.Droid.Views.Activities;
using TelraDex.Resources;
using Xamarin.Essentials;
using Xunit;

namespace TelraDex.Tests
{
	/// <summary>Le menu, les paramètres, les paramètres avancés et « À propos », menés comme l'utilisateur.</summary>
	public class SettingsTests
	{
		/// <summary>
		/// Resolves the main screen afresh on each use, because the drawer belongs to whatever
		/// activity hosts the main screen at that moment.
		/// </summary>
		private static DrawerLayout Tiroir => TestApp.Vue(TestApp.Ecran<MainViewModel>()).FindViewById<DrawerLayout>(Resource.Id.drawer_layout);

		/// <summary>Les libellés des lignes du menu, et son en-tête.</summary>
		private static string Menu()
		{
			var vue = TestApp.Vue(TestApp.Ecran<MenuViewModel>());
			var items = vue.FindViewById<ViewGroup>(Resource.Id.Menu_Items);
			return string.Join("|", Enumerable.Range(0, items.ChildCount).Select(i => items.GetChildAt(i).FindViewById<TextView>(Resource.Id.MenuItem_Libelle).Text)
				.Prepend(vue.FindViewById<TextView>(Resource.Id.Menu_Entete).Text));
		}

		/// <summary>
		/// Services come from the MvvmCross container, so the tests see the same instances as the
		/// app.
		/// </summary>
		private static T Service<T>() where T : class => Mvx.IoCProvider.Resolve<T>();

		[Fact]
		public async Task MenuCompletOuLegerEtActualiseParLeMessageMenu()
		{
			await TestApp.Connecter();
			Assert.False(Tiroir.IsDrawerOpen(GravityCompat.Start));
			Assert.Equal(string.Join("|", "", AppResources.Selvache_Titre, AppResources.Galerie_Titre, AppResources.ListeIA_Titre, AppResources.Synchro_Taureaux,
				AppResources.Parametres_Titre, AppResources.About_Titre), Menu());
			// OuvrirMenu picks the item by its label, so the label must match the menu text
			// exactly.
			TestApp.Vue(await TestApp.OuvrirMenu<AboutViewModel>(AppResources.About_Titre)); // l'item choisi montre son écran et ferme le tiroir
			Assert.False(Tiroir.IsDrawerOpen(GravityCompat.Start));

			// Version légère : le bouton menu de l'endoscope ouvre le tiroir
			var endoscope = await TestApp.Connecter("light@telradex.test", "light2024");
			TestApp.Vue(endoscope).FindViewById(Resource.Id.Endoscope_MenuButton).PerformClick();
			Assert.True(Tiroir.IsDrawerOpen(GravityCompat.Start));
			var leger = string.Join("|", AppResources.VersionLight, AppResources.Galerie_Titre, AppResources.Parametres_Titre, AppResources.About_Titre);
			Assert.Equal(leger, Menu());
			// Flipping the flag alone changes nothing on screen. Only an update message naming the
			// menu makes it rebuild.
			ContextService.isVersionLight = false; // passé en version complète au serveur
			Service<IMvxMessenger>().Publish(new ActualisationMessage(this, true, "IA"));
			// An update for "IA" leaves the menu unchanged, still in its light form.
			Assert.Equal(leger, Menu());
			Service<IMvxMessenger>().Publish(new ActualisationMessage(this, true, "Menu"));
			// Seven segments means the header plus the six full-version items.
			Assert.Equal(7, Menu().Split('|').Length);
		}

		private static void LancerConnecte(params (string, object)[] preferences)
		{
			// These defaults start the app in French with the legal notice accepted and a login
			// set, so no sign-in step is needed. The caller's preferences are appended after them.
			TestApp.NouvelAppareil(new (string, object)[] { ("langue", "fr"), ("infoslegales", true), ("login", "eleveur@telradex.test") }.Concat(preferences).ToArray());
			TestApp.Lancer();
		}

		private static T Widget<T>(MvvmCross.ViewModels.IMvxViewModel ecran, int id) where T : View => TestApp.Vue(ecran).FindViewById<T>(id);

		[Fact]
		public async Task LangueChoisieRedemarreSurLesParametresDansCetteLangueCompteEtAvancesUneFoisDebloques()
		{
			LancerConnecte();
			var ecran = await TestApp.OuvrirMenu<ParametresViewModel>(AppResources.Parametres_Titre);
			var langues = Widget<MvxSpinner>(ecran, Resource.Id.Parametres_Langues);
			Assert.Equal("Français", langues.SelectedItem.ToString());
			Assert.Equal(ViewStates.Gone, Widget<View>(ecran, Resource.Id.Parametres_Avances).Visibility);

			// The harness reports opened web pages on the console as "[browser]" followed by the
			// address, so the output is captured around the click and restored before the
			// assertions.
			var (console, avant) = (new StringWriter(), Console.Out);
			Console.SetOut(console);
			Widget<View>(ecran, Resource.Id.Parametres_MajInfos).PerformClick(); // la page du compte
			Console.SetOut(avant);
			Assert.Contains("[browser] " + Service<ContextService>().MyTelraDexLoginUrl, console.ToString());

			// This is set before the language change so that the restarted settings screen already
			// shows the advanced entry.
			Preferences.Set("Show_Param_Avance", true); // débloqués depuis « À propos »
			var principale = Instrumentation.Current;
			// The spinner item is found by its displayed text, so the test does not depend on the
			// order of the languages.
			langues.SetSelection(Enumerable.Range(0, langues.ChildCount).Single(i => ((TextView)langues.GetChildAt(i)).Text == "English"));

			// L'application redémarre sur les paramètres, en anglais
			ecran = TestApp.Ecran<ParametresViewModel>();
			Assert.NotSame(principale, Instrumentation.Current);
			// The new settings screen must live in the new activity, not in the one replaced by
			// the restart.
			Assert.Same(Instrumentation.Current, ((AndroidX.Fragment.App.Fragment)MvxAndroidViewPresenter.ViewFor(ecran)).Activity);
			Assert.Equal(("en", "en"), (Preferences.Get("langue", null), CultureInfo.CurrentUICulture.TwoLetterISOLanguageName));
			Assert.Equal("English", Widget<MvxSpinner>(ecran, Resource.Id.Parametres_Langues).SelectedItem.ToString());
			var avances = Widget<View>(ecran, Resource.Id.Parametres_Avances);
			Assert.Equal(ViewStates.Visible, avances.Visibility);
			avances.PerformClick();
			Assert.IsType<ParametresAvancesViewModel>(MvxAndroidViewPresenter.Current);
		}

		[Fact]
		public async Task GaucherChoisiDansLesParametresPasseLeBoutonVideoAGauche()
		{
			LancerConnecte();
			var endoscope = TestApp.Ecran<EndoscopeViewModel>();
			(ViewStates, ViewStates) Video() => (Widget<View>(endoscope, Resource.Id.Endoscope_SaveVideoButtonLeft).Visibility,
				Widget<View>(endoscope, Resource.Id.Endoscope_SaveVideoButtonRight).Visibility);
			// By default the user is right-handed, so only the right-hand video button is shown.
			Assert.Equal((ViewStates.Gone, ViewStates.Visible), Video());
			var ecran = await TestApp.OuvrirMenu<ParametresViewModel>(AppResources.Parametres_Titre);
			var (droitier, gaucher) = (Widget<RadioButton>(ecran, Resource.Id.Parametres_Droitier), Widget<RadioButton>(ecran, Resource.Id.Parametres_Gaucher));
			Assert.True(droitier.Checked && !gaucher.Checked);

			gaucher.PerformClick();

			Assert.True(!droitier.Checked && gaucher.Checked);
			// The choice is stored as the string "false", not as a boolean.
			Assert.Equal("false", Preferences.Get("droitier", null));
			Instrumentation.PressBack(); // retour à l'endoscope
			Assert.Equal((ViewStates.Visible, ViewStates.Gone), Video());
		}

		[Fact]
		public async Task EnvoiDesIADecocheSuiviParLaSynchronisationOuverteDepuisLesParametres()
		{
			await TestApp.Connecter();
			var ecran = await TestApp.OuvrirMenu<ParametresViewModel>(AppResources.Parametres_Titre);
			var envoiIA = Widget<CheckBox>(ecran, Resource.Id.Parametres_AuthSendNotifs);
			Assert.True(envoiIA.Checked && Widget<CheckBox>(ecran, Resource.Id.Parametres_AuthSaveMedias).Checked);

			envoiIA.PerformClick();
			Widget<View>(ecran, Resource.Id.Parametres_Synchroniser).PerformClick();

			Assert.False(Preferences.Get("auth_send_notifs", true));
			var synchro = TestApp.Ecran<SynchronisationViewModel>();
			Assert.IsType<SynchronisationActivity>(Instrumentation.Current);
			Widget<View>(synchro, Resource.Id.Synchro_Synchroniser).PerformClick();
			// Polls every 100 ms for at most 300 rounds, about 30 seconds, and stops as soon as
			// the sync reports it has finished.
			for (int i = 0; i < 300 && synchro.Synchronizing; i++)
				await Task.Delay(100);
			// An empty action queued on the main thread returns only after earlier main-thread
			// work, so the step list is laid out before it is read.
			Instrumentation.RunOnMainThread(() => { }); // la liste des étapes mise en page
			var etapes = Widget<ViewGroup>(synchro, Resource.Id.Synchro_Etapes);
			var titres = Enumerable.Range(0, etapes.ChildCount).Select(i => etapes.GetChildAt(i).FindViewById<TextView>(Resource.Id.SynchroEtape_Titre).Text).ToList();
			Assert.Contains(AppResources.Synchro_EnvoiMedias, titres);
			Assert.DoesNotContain(AppResources.Synchro_EnvoiIAs, titres);
		}

		[Fact]
		public async Task ParametresAvancesSaisisEcritsDansConfigurationEtPortNonNumeriqueRefuse()
		{
			LancerConnecte(("Show_Param_Avance", true));
			var parametres = await TestApp.OuvrirMenu<ParametresViewModel>(AppResources.Parametres_Titre);
			Widget<View>(parametres, Resource.Id.Parametres_Avances).PerformClick();
			var ecran = TestApp.Ecran<ParametresAvancesViewModel>();

			foreach (var (champ, texte) in new[] { (Resource.Id.ParametresAvances_IPAdresse, "192.168.4.1"), (Resource.Id.ParametresAvances_PortMJPEG, "8081"),
				(Resource.Id.ParametresAvances_MasqueSSID, "ENDO_"), (Resource.Id.ParametresAvances_PortTCP, "40001") })
				Widget<EditText>(ecran, champ).Text = texte;

			// Un port non numérique est refusé par le modèle de vue (journalisé) : le champ garde la saisie, la configuration l'ancien port
			var port = Widget<EditText>(ecran, Resource.Id.ParametresAvances_PortTCP);
			// The letter O inside the digits makes the value non-numeric.
			port.Text = "4O283";
			// The field keeps what was typed, while the view model still holds the last valid
			// port, 40001.
			Assert.Equal(("4O283", "40001"), (port.Text, ecran.TCPPort));
			var ini = File.ReadAllText(Path.Combine(TestApp.Dossier, "files", "configuration.ini"));
			// Carriage returns are removed so the expected section matches whatever line endings
			// the file was written with.
			Assert.Contains("[Endoscope]\nIPAddress = 192.168.4.1\nMJpegPort = 8081\nSSIDMask = ENDO_\nTCPPort = 40001\n", ini.Replace("\r", ""));
		}

		[Fact]
		public async Task AProposNomVersionTexteEtSeptAppuisPourLesParametresAvances()
		{
			// Une clé à false (ancien blocage) est effacée au premier appui, qui compte
			LancerConnecte(("Show_Param_Avance", false));
			var ecran = await TestApp.OuvrirMenu<AboutViewModel>(AppResources.About_Titre);
			var texte = TestApp.Vue(ecran).FindViewById<TextView>(Resource.Id.About_Texte);
			Assert.Equal(("TelraDex", "1.0"), (ecran.Nom, ecran.Version));
			Assert.Equal("TelraDex 1.0" + Environment.NewLine + AppResources.Copyright, texte.Text);
			// Substring(8) removes the "[toast]" prefix and the space after it.
			string Toasts() => string.Join("|", UserDialogs.Shown.Where(o => o.StartsWith("[toast]")).Select(o => o.Substring(8)));
			string Encore(int n) => AppResources.Appuyez_Encore + n + AppResources.Appuyez_Encore_Fin;

			// Six taps produce only four countdown toasts, from 4 down to 1, so the first two taps
			// show nothing.
			for (int i = 0; i < 6; i++)
				texte.PerformClick();
			Assert.Equal(string.Join("|", Encore(4), Encore(3), Encore(2), Encore(1)), Toasts());
			// After six taps the old false value has been erased and nothing has been written in
			// its place yet.
			Assert.False(Preferences.ContainsKey("Show_Param_Avance"));
			// The seventh tap turns on the advanced settings.
			texte.PerformClick();
			Assert.True(Preferences.Get("Show_Param_Avance", false));
			texte.PerformClick();
			// The eighth tap only reports that the advanced settings are already on, right after
			// the message that turned them on.
			Assert.EndsWith(AppResources.Params_Avances_Actives + "|" + AppResources.Params_Avances_Deja_Actives, Toasts());
		}
	}
}
