using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Microsoft.AspNetCore.Builder;
using MvvmCross;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;
using TelraDex.Core.Services;
using TelraDex.Core.ViewModels;
using TelraDex.Droid;
using TelraDex.Server;
using Xamarin.Essentials;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelraDex.Tests
{
	/// <summary>
	/// Démarre l'application comme le lanceur : dossier de l'appareil, puis l'activité SplashScreen par le stand-in Android.
	/// </summary>
	public static class TestApp
	{
		public static string Dossier { get; private set; }

		/// <summary>Un appareil neuf, avec des préférences déjà posées s'il en faut.</summary>
		public static string NouvelAppareil(params (string cle, object valeur)[] preferences)
		{
			Dossier = TestDb.NewFolder();
			// Set before the preferences below are written, for the folder just created.
			Environment.SetEnvironmentVariable("ANDROID_DATA", Dossier);
			foreach (var (cle, valeur) in preferences)
			{
				// Values that are not bool or DateTime are cast to string, so any other type
				// throws InvalidCastException.
				if (valeur is bool b) Preferences.Set(cle, b);
				else if (valeur is DateTime d) Preferences.Set(cle, d);
				else Preferences.Set(cle, (string)valeur);
			}
			return Dossier;
		}

		/// <summary>Lance l'application sur l'appareil courant.</summary>
		public static IMvxViewModel Lancer()
		{
			// Clears the previous test's state. Without it, a "[loading] hide" left in
			// UserDialogs.Shown would end the login wait early.
			AndroidDevice.Reset();
			UserDialogs.Reset();
			Instrumentation.Launch(typeof(SplashScreen));
			return MvxAndroidViewPresenter.Current;
		}

		private static WebApplication serveur;

		/// <summary>Le serveur de remplacement (stubs/TelraDex.Server), démarré une fois pour tous les tests, sur un port libre.</summary>
		public static string UrlServeur { get; private set; }

		/// <summary>Le dossier de données du serveur : sa base (telradex-server.db), les médias et journaux reçus.</summary>
		public static string DossierServeur { get; private set; }

		public static void DemarrerServeur()
		{
			// Started only once: later calls keep the same server, port and data folder for every
			// test.
			if (serveur != null)
				return;
			// Port 0 lets the OS pick a free loopback port; the listener is stopped at once so the
			// server can bind that port.
			var libre = new TcpListener(IPAddress.Loopback, 0);
			libre.Start();
			int port = ((IPEndPoint)libre.LocalEndpoint).Port;
			libre.Stop();
			serveur = TelraDexServer.Build(port, DossierServeur = TestDb.NewFolder());
			serveur.StartAsync().GetAwaiter().GetResult();
			UrlServeur = $"http://127.0.0.1:{port}";
		}

		/// <summary>
		/// Un nouvel utilisateur : langue choisie, texte légal accepté, puis connexion par l'écran de login
		/// (utilisateur, paramètres, cheptels et vaches téléchargés).
		/// </summary>
		public static async Task<IMvxViewModel> Connecter(string login = "eleveur@telradex.test", string motDePasse = "vache2024")
		{
			NouvelAppareil(("langue", "fr"), ("infoslegales", true));
			Lancer();
			return await Identifier(login, motDePasse);
		}

		/// <summary>
		/// Sur l'écran de login, configuration.ini pointée sur le serveur : l'identifiant et le mot de passe tapés, un appui
		/// sur "Se connecter", jusqu'à la fin de la connexion (écran principal, ou message d'erreur).
		/// </summary>
		public static async Task<IMvxViewModel> Identifier(string login, string motDePasse)
		{
			DemarrerServeur();
			// Saved before the click, so the login goes to the local server.
			var configuration = Mvx.IoCProvider.Resolve<ContextService>().Configuration;
			configuration.Synchronisation.Url = UrlServeur;
			configuration.Save();

			// Up to 100 × 50 ms = 5 s. If the login screen never shows, Vue throws
			// InvalidOperationException.
			for (int i = 0; i < 100 && MvxAndroidViewPresenter.ViewFor(Ecran<LoginViewModel>()) == null; i++)
				await Task.Delay(50); // l'écran de login, montré quand le lancement a fini
			var vue = Vue(Ecran<LoginViewModel>());
			vue.FindViewById<EditText>(Resource.Id.Login_Identifiant).Text = login;
			vue.FindViewById<EditText>(Resource.Id.Login_MotDePasse).Text = motDePasse;
			vue.FindViewById(Resource.Id.Login_Connexion).PerformClick();
			// Up to 300 × 100 ms = 30 s. It waits for the loading dialog to hide and for either
			// the main screen or an alert. On timeout it returns the current screen anyway.
			for (int i = 0; i < 300 && !(UserDialogs.Shown.Contains("[loading] hide") && (Ecran<MainViewModel>() != null || UserDialogs.Shown.Any(o => o.StartsWith("[alert]")))); i++)
				await Task.Delay(100);
			Instrumentation.RunOnMainThread(() => { }); // l'écran tel qu'il est vu : le fil principal a fini sa tâche en cours
			return MvxAndroidViewPresenter.Current;
		}

		/// <summary>
		/// This is the most recently shown screen of type T, or null if there is none.
		/// </summary>
		public static T Ecran<T>() where T : class, IMvxViewModel
		{
			return MvxAndroidViewPresenter.Shown.OfType<T>().LastOrDefault();
		}

		/// <summary>
		/// Le tiroir de l'écran principal ouvert (glissement depuis le bord), un appui sur l'item du menu de ce libellé,
		/// jusqu'à ce que l'écran qu'il lance soit montré.
		/// </summary>
		public static async Task<T> OuvrirMenu<T>(string libelle) where T : class, IMvxViewModel
		{
			// Compared by reference, so an already shown T counts only once a newer instance
			// replaces it. The wait is at most 200 × 50 ms = 10 s.
			var avant = Ecran<T>();
			Vue(Ecran<MainViewModel>()).FindViewById<AndroidX.DrawerLayout.Widget.DrawerLayout>(Resource.Id.drawer_layout).OpenDrawer(AndroidX.Core.View.GravityCompat.Start);
			var items = Vue(Ecran<MenuViewModel>()).FindViewById<ViewGroup>(Resource.Id.Menu_Items);
			// Single throws unless exactly one item has this label.
			Enumerable.Range(0, items.ChildCount).Select(items.GetChildAt).Single(o => o.FindViewById<TextView>(Resource.Id.MenuItem_Libelle).Text == libelle).PerformClick();
			for (int i = 0; i < 200 && Ecran<T>() == avant; i++)
				await Task.Delay(50);
			Instrumentation.RunOnMainThread(() => { });
			return Ecran<T>();
		}

		public static List<string> Montres => MvxAndroidViewPresenter.Shown.Select(o => o.GetType().Name).ToList();

		/// <summary>La vue qui montre l'écran : celle de son fragment, ou le contenu de son activité.</summary>
		public static View Vue(IMvxViewModel ecran) => MvxAndroidViewPresenter.ViewFor(ecran) switch
		{
			AndroidX.Fragment.App.Fragment fragment => fragment.View,
			Activity activite => activite.Window.DecorView,
			_ => throw new InvalidOperationException($"{ecran?.GetType().Name} : aucune vue ne le montre")
		};
	}
}
