using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.Views;
using Android.Widget;
using AndroidX.Core.View;
using AndroidX.DrawerLayout.Widget;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Platforms.Android.Presenters;
using TelraDex.Core.Services;
using TelraDex.Core.ViewModels;
using TelraDex.Droid;
using TelraDex.Resources;
using Xamarin.Essentials;
using Xunit;

namespace TelraDex.Tests
{
	/// <summary>Le menu, les paramètres, les paramètres avancés et « À propos », menés comme l'utilisateur.</summary>
	public class SettingsTests
	{
		private static DrawerLayout Tiroir => TestApp.Vue(TestApp.Ecran<MainViewModel>()).FindViewById<DrawerLayout>(Resource.Id.drawer_layout);

		/// <summary>Les libellés des lignes du menu, et son en-tête.</summary>
		private static string Menu()
		{
			var vue = TestApp.Vue(TestApp.Ecran<MenuViewModel>());
			var items = vue.FindViewById<ViewGroup>(Resource.Id.Menu_Items);
			return string.Join("|", Enumerable.Range(0, items.ChildCount).Select(i => items.GetChildAt(i).FindViewById<TextView>(Resource.Id.MenuItem_Libelle).Text)
				.Prepend(vue.FindViewById<TextView>(Resource.Id.Menu_Entete).Text));
		}

		private static T Service<T>() where T : class => Mvx.IoCProvider.Resolve<T>();

		[Fact]
		public async Task MenuCompletOuLegerEtActualiseParLeMessageMenu()
		{
			await TestApp.Connecter();
			Assert.False(Tiroir.IsDrawerOpen(GravityCompat.Start));
			Assert.Equal(string.Join("|", "", AppResources.Selvache_Titre, AppResources.Galerie_Titre, AppResources.ListeIA_Titre, AppResources.Synchro_Taureaux,
				AppResources.Parametres_Titre, AppResources.About_Titre), Menu());
			TestApp.Vue(await TestApp.OuvrirMenu<AboutViewModel>(AppResources.About_Titre)); // l'item choisi montre son écran et ferme le tiroir
			Assert.False(Tiroir.IsDrawerOpen(GravityCompat.Start));

			// Version légère : le bouton menu de l'endoscope ouvre le tiroir
			var endoscope = await TestApp.Connecter("light@telradex.test", "light2024");
			TestApp.Vue(endoscope).FindViewById(Resource.Id.Endoscope_MenuButton).PerformClick();
			Assert.True(Tiroir.IsDrawerOpen(GravityCompat.Start));
			var leger = string.Join("|", AppResources.VersionLight, AppResources.Galerie_Titre, AppResources.Parametres_Titre, AppResources.About_Titre);
			Assert.Equal(leger, Menu());
			ContextService.isVersionLight = false; // passé en version complète au serveur
			Service<IMvxMessenger>().Publish(new ActualisationMessage(this, true, "IA"));
			Assert.Equal(leger, Menu());
			Service<IMvxMessenger>().Publish(new ActualisationMessage(this, true, "Menu"));
			Assert.Equal(7, Menu().Split('|').Length);
		}

		private static void LancerConnecte(params (string, object)[] preferences)
		{
			TestApp.NouvelAppareil(new (string, object)[] { ("langue", "fr"), ("infoslegales", true), ("login", "eleveur@telradex.test") }.Concat(preferences).ToArray());
			TestApp.Lancer();
		}

		[Fact]
		public async Task ParametresLanguesCompteEtAvancesUneFoisDebloques()
		{
			LancerConnecte();
			var ecran = await TestApp.OuvrirMenu<ParametresViewModel>(AppResources.Parametres_Titre);
			Assert.True(ecran.Langues.Count > 1 && ecran.Langues.Any(o => o.Code == "fr"));

			var (console, avant) = (new StringWriter(), Console.Out);
			Console.SetOut(console);
			await ecran.MajInfosAsync(); // la page du compte
			Console.SetOut(avant);
			Assert.Contains("[browser] " + Service<ContextService>().MyTelraDexLoginUrl, console.ToString());

			Assert.False(ecran.ShowAdvancedParameters);
			Preferences.Set("Show_Param_Avance", true);
			Assert.True(ecran.ShowAdvancedParameters);
			await ecran.AdvancedCommand.ExecuteAsync();
			Assert.IsType<ParametresAvancesViewModel>(MvxAndroidViewPresenter.Current);
		}

		[Fact]
		public async Task ParametresAvancesEcritsDansConfigurationEtPortNonNumeriqueRefuse()
		{
			LancerConnecte(("Show_Param_Avance", true));
			var parametres = await TestApp.OuvrirMenu<ParametresViewModel>(AppResources.Parametres_Titre);
			await parametres.AdvancedCommand.ExecuteAsync();
			var ecran = TestApp.Ecran<ParametresAvancesViewModel>();

			(ecran.IPAddress, ecran.MJpegPort, ecran.SSIDMask, ecran.TCPPort) = ("192.168.4.1", "8081", "ENDO_", "40001");
			Assert.Throws<FormatException>(() => ecran.TCPPort = "4OOO2");
			Assert.Equal("40001", ecran.TCPPort);
			var ini = File.ReadAllText(Path.Combine(TestApp.Dossier, "files", "configuration.ini"));
			Assert.Contains("[Endoscope]\nIPAddress = 192.168.4.1\nMJpegPort = 8081\nSSIDMask = ENDO_\nTCPPort = 40001\n", ini.Replace("\r", ""));
		}

		[Fact]
		public async Task AProposNomVersionTexteEtSeptAppuisPourLesParametresAvances()
		{
			// Une clé à false (ancien blocage) est effacée au premier appui, qui compte
			LancerConnecte(("Show_Param_Avance", false));
			var ecran = await TestApp.OuvrirMenu<AboutViewModel>(AppResources.About_Titre);
			var texte = TestApp.Vue(ecran).FindViewById<Android.Widget.TextView>(Resource.Id.About_Texte);
			Assert.Equal(("TelraDex", "1.0"), (ecran.Nom, ecran.Version));
			Assert.Equal("TelraDex 1.0" + Environment.NewLine + AppResources.Copyright, texte.Text);
			string Toasts() => string.Join("|", UserDialogs.Shown.Where(o => o.StartsWith("[toast]")).Select(o => o.Substring(8)));
			string Encore(int n) => AppResources.Appuyez_Encore + n + AppResources.Appuyez_Encore_Fin;

			for (int i = 0; i < 6; i++)
				texte.PerformClick();
			Assert.Equal(string.Join("|", Encore(4), Encore(3), Encore(2), Encore(1)), Toasts());
			Assert.False(Preferences.ContainsKey("Show_Param_Avance"));
			texte.PerformClick();
			Assert.True(Preferences.Get("Show_Param_Avance", false));
			texte.PerformClick();
			Assert.EndsWith(AppResources.Params_Avances_Actives + "|" + AppResources.Params_Avances_Deja_Actives, Toasts());
		}
	}
}
