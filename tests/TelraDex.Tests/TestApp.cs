using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Android.App;
using Android.OS;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;
using TelraDex.Droid;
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
			Environment.SetEnvironmentVariable("ANDROID_DATA", Dossier);
			foreach (var (cle, valeur) in preferences)
			{
				if (valeur is bool b) Preferences.Set(cle, b);
				else if (valeur is DateTime d) Preferences.Set(cle, d);
				else Preferences.Set(cle, (string)valeur);
			}
			return Dossier;
		}

		/// <summary>Lance l'application sur l'appareil courant ; les réponses de l'utilisateur aux dialogues sont données d'avance.</summary>
		public static IMvxViewModel Lancer(params object[] reponses)
		{
			AndroidDevice.Reset();
			UserDialogs.Reset();
			foreach (var reponse in reponses)
				UserDialogs.Answers.Enqueue(reponse);
			Instrumentation.Launch(typeof(SplashScreen));
			return MvxAndroidViewPresenter.Current;
		}

		public static T Ecran<T>() where T : class, IMvxViewModel
		{
			return MvxAndroidViewPresenter.Shown.OfType<T>().LastOrDefault();
		}

		public static List<string> Montres => MvxAndroidViewPresenter.Shown.Select(o => o.GetType().Name).ToList();
	}
}
