/*
 * Drives the endoscope screen from the user's side against an EndoscopeStandIn device: live image,
 * photos, video, battery levels and joining its Wi-Fi network. Allumer starts the device on two
 * loopback ports, adds its access point to the simulated phone and saves those ports in the
 * configuration. Connecter then puts the phone on that network and touches Retry. Every check on
 * views goes through Attendre, which reads them on the main thread and polls until the screen
 * catches up. Dispose sends the app to the background before stopping the device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Net.Wifi;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters;
using n2jSoft.Iconify.Droid.Widget;
using TelraDex.Core.Services;
using TelraDex.Core.ViewModels;
using TelraDex.Droid;
using TelraDex.Droid.Helpers;
using TelraDex.Droid.Services;
using TelraDex.Droid.Views.Fragments;
using TelraDex.Endoscope;
using TelraDex.Resources;
using TelraDex.Service.Animal;
using TelraDex.Service.Cheptel;
using TelraDex.Service.Media;
using Xamarin.Essentials;
using Xunit;

namespace TelraDex.Tests
{
	/// <summary>
	/// L'endoscope : image en direct, photo, vidéo, batteries et connexion Wi-Fi, contre l'endoscope de remplacement.
	/// </summary>
	public class EndoscopeTests : IDisposable
	{
		/// <summary>
		/// The device's access point name and key. Several tests also store them in the endoscopes
		/// preference as a JSON object mapping the name to the key.
		/// </summary>
		private const string Ssid = "TELRADEX_0042", Cle = "cle-endo-42";
		/// <summary>
		/// Null until Allumer runs, which is why Dispose uses the null-conditional call.
		/// </summary>
		private EndoscopeStandIn endoscope;

		// L'écran quitté (l'application passe en arrière-plan, le flux est arrêté), puis l'endoscope éteint.
		public void Dispose()
		{
			Instrumentation.MoveToBackground();
			endoscope?.Dispose();
		}

		private static int PortLibre()
		{
			// Port 0 lets the system pick a free loopback port; the listener is stopped right away
			// so the device can bind that port itself.
			var libre = new TcpListener(IPAddress.Loopback, 0);
			libre.Start();
			int port = ((IPEndPoint)libre.LocalEndpoint).Port;
			libre.Stop();
			return port;
		}

		/// <summary>L'endoscope de remplacement allumé (son Wi-Fi à portée), configuration.ini pointée sur lui.</summary>
		private void Allumer(int niveau = 75)
		{
			// One port for the MJPEG image stream and one for the TCP channel; niveau is the
			// battery level the screen is later expected to show.
			int mjpeg = PortLibre(), tcp = PortLibre();
			endoscope = EndoscopeStandIn.Start(mjpeg, tcp, niveau);
			AndroidDevice.AddAccessPoint(Ssid, Cle);
			var configuration = Mvx.IoCProvider.Resolve<ContextService>().Configuration;
			configuration.Endoscope.IPAddress = "127.0.0.1";
			configuration.Endoscope.MJpegPort = mjpeg;
			configuration.Endoscope.TCPPort = tcp;
			configuration.Save();
		}

		private void Eteindre()
		{
			AndroidDevice.RemoveAccessPoint(Ssid);
			endoscope.Dispose();
		}

		private static T Widget<T>(EndoscopeViewModel ecran, int id) where T : View => TestApp.Vue(ecran).FindViewById<T>(id);

		/// <summary>Le téléphone déjà sur le Wi-Fi de l'endoscope ; « Réessayer » lance le flux, dont les images arrivent à l'écran.</summary>
		private static void Connecter(EndoscopeViewModel ecran)
		{
			// Setting CurrentSsid puts the simulated phone on the device's network without any
			// scan.
			AndroidDevice.CurrentSsid = Ssid;
			Relancer(ecran);
			var image = Widget<DynamicImageView>(ecran, Resource.Id.Endoscope_CameraSwitchButton);
			Assert.True(Attendre(() => (image.Drawable as BitmapDrawable)?.Bitmap.Width > 0));
		}

		private static void Appuyer(EndoscopeViewModel ecran, int id) => Widget<View>(ecran, id).PerformClick();

		/// <summary>Après 15 s d'attente du réseau, l'écran propose « Réessayer » : l'utilisateur le touche.</summary>
		private static void Relancer(EndoscopeViewModel ecran)
		{
			var relance = Widget<View>(ecran, Resource.Id.Endoscope_RetryButton);
			// 20 s leaves a margin over the 15 s network wait before the button becomes visible.
			Assert.True(Attendre(() => relance.Visibility == ViewStates.Visible, 20));
			relance.PerformClick();
		}

		// L'écran regardé entre deux tâches du fil principal, comme l'utilisateur le voit avant de toucher
		private static bool Attendre(Func<bool> condition, int secondes = 10)
		{
			bool Vu()
			{
				var vu = false;
				Instrumentation.RunOnMainThread(() => vu = condition());
				return vu;
			}
			var fin = DateTime.Now.AddSeconds(secondes);
			// Polls every 50 ms until the deadline, then checks once more, so a condition that
			// turns true at the last moment still passes. With secondes set to 0 the deadline has
			// already passed, so the result rests on that final check.
			while (!Vu() && DateTime.Now < fin)
				Thread.Sleep(50);
			return Vu();
		}

		/// <summary>
		/// The light account's login returns the endoscope screen itself.
		/// </summary>
		private static async Task<EndoscopeViewModel> VersionLight()
			=> (EndoscopeViewModel)await TestApp.Connecter("light@telradex.test", "light2024");

		/// <summary>Version complète : connecté sans vache, on la choisit (« Sélectionner »), puis l'endoscope en accueil.</summary>
		private static async Task<EndoscopeViewModel> AvecVache()
		{
			await TestApp.Connecter();
			// With no cow chosen, the full version does not open the endoscope screen; the cow
			// selection is shown instead.
			Assert.Null(TestApp.Ecran<EndoscopeViewModel>());
			var selection = TestApp.Vue(MvxAndroidViewPresenter.Current);
			var cheptels = selection.FindViewById<MvxSpinner>(Resource.Id.AnimalSelection_Cheptel);
			cheptels.SetSelection(Lignes(cheptels).FindIndex(o => ((TextView)o).Text == "35123456"));
			// The action-sheet answer is queued before the touch that opens the sheet.
			UserDialogs.Answers.Enqueue(AppResources.Selectionner);
			Lignes(selection.FindViewById<ViewGroup>(Resource.Id.AnimalSelection_Liste))
				.Single(o => o.FindViewById<TextView>(Resource.Id.AnimalSelectionItem_Nom).Text == "MARGUERITE").PerformClick(); // 3512345001
			var ecran = (EndoscopeViewModel)MvxAndroidViewPresenter.Current;
			// Choosing the cow leads through the main and menu screens to the endoscope screen,
			// the last three shown.
			Assert.Equal(new[] { "MainViewModel", "MenuViewModel", "EndoscopeViewModel" }, TestApp.Montres.TakeLast(3));
			return ecran;
		}

		private static List<View> Lignes(ViewGroup liste) => Enumerable.Range(0, liste.ChildCount).Select(liste.GetChildAt).ToList();

		private static string Medias => Mvx.IoCProvider.Resolve<FileSystemService>().DossierMedias;

		[Fact]
		public async Task ImageEnDirectUneFoisConnecteEtAttenteQuandLeFluxSArrete()
		{
			var ecran = await VersionLight();
			// Before any device exists, the screen is already waiting for the network and
			// retrying.
			Assert.True(ecran.WaitingForNetwork && ecran.Retrying);
			Allumer();

			Connecter(ecran);
			Assert.True(ecran.ImageIsDisplayed && !ecran.WaitingForNetwork);

			// Endoscope éteint : de nouveau en attente, le Wi-Fi n'est plus là et la relance est proposée
			Eteindre();
			// Stopping the device clears the image and puts the screen back into waiting, with
			// retry offered.
			Assert.True(Attendre(() => !ecran.ImageIsDisplayed && ecran.WaitingForNetwork && ecran.Retrying));
			Assert.True(Attendre(() => UserDialogs.Shown.Any(o => o.Contains(AppResources.Endo_Indispo))));
		}

		[Fact]
		public async Task Android10RejointLEndoscopeMemoriseAvecSaCle()
		{
			var ecran = await VersionLight();
			Allumer();
			// Android 10 setup: the phone sits on a saved home network, while previousSsid and the
			// stored key name the endoscope network it is expected to rejoin on Retry.
			AndroidDevice.SaveNetwork("Maison", "maison-wifi");
			AndroidDevice.AddAccessPoint("Maison", "maison-wifi");
			AndroidDevice.CurrentSsid = "Maison";
			Preferences.Set("previousSsid", Ssid);
			Preferences.Set("endoscopes", $"{{\"{Ssid}\":\"{Cle}\"}}");

			Relancer(ecran);

			Assert.True(Attendre(() => ecran.ImageToDisplay != null));
			Assert.Equal(Ssid, AndroidDevice.CurrentSsid);
		}

		[Fact]
		public async Task Android9RelanceeSurLeWifiDeLEndoscopeRetrouveLImage()
		{
			var ecran = await VersionLight();
			// SdkInt 28 selects the Android 9 path before the device is started.
			AndroidDevice.SdkInt = 28;
			Allumer();
			Preferences.Set("endoscopes", $"{{\"{Ssid}\":\"{Cle}\"}}");
			Relancer(ecran);
			Assert.True(Attendre(() => ecran.ImageIsDisplayed));

			// L'application quittée puis relancée par le lanceur, le téléphone toujours sur le Wi-Fi de l'endoscope
			Instrumentation.MoveToBackground();
			Instrumentation.Launch(typeof(SplashScreen));
			// Relaunching creates a new endoscope view model; the wait lasts until it has a view
			// attached, and the test then works with that new screen.
			Assert.True(Attendre(() => TestApp.Ecran<EndoscopeViewModel>() is { } nouvel && MvxAndroidViewPresenter.ViewFor(nouvel) != null));
			ecran = TestApp.Ecran<EndoscopeViewModel>();
			Assert.Equal(Ssid, AndroidDevice.CurrentSsid);

			Relancer(ecran);
			Assert.True(Attendre(() => ecran.ImageIsDisplayed));
		}

		[Fact]
		public async Task PhotoEnregistreLImageSousLaDateEtLaVacheAvecSonMedia()
		{
			var ecran = await AvecVache();
			// Pas encore d'image : message d'erreur, aucun fichier
			Appuyer(ecran, Resource.Id.Endoscope_PhotoButton);
			Assert.True(Attendre(() => Instrumentation.Toasts.Contains(AppResources.Endoscope_ErreurEnregistrementImage)));
			Assert.Empty(Directory.GetFiles(Medias));
			Allumer();
			Connecter(ecran);

			Appuyer(ecran, Resource.Id.Endoscope_PhotoButton);
			// Un appui seul sur l'image ne prend pas de photo, un double appui si
			Appuyer(ecran, Resource.Id.Endoscope_CameraSwitchButton);
			Thread.Sleep(300);
			Appuyer(ecran, Resource.Id.Endoscope_CameraSwitchButton);
			Appuyer(ecran, Resource.Id.Endoscope_CameraSwitchButton);

			Assert.True(Attendre(() => Instrumentation.Toasts.Count(o => o == AppResources.Endoscope_ImageEnregistree) == 2));
			var photos = Directory.GetFiles(Medias, "*.png");
			Assert.Equal(2, photos.Length);
			foreach (var photo in photos)
			{
				var nom = Path.GetFileName(photo);
				// Fourteen digits, then the chosen cow's official number.
				Assert.Matches(@"^\d{14}_3512345001\.png$", nom);
				// 0xFF 0xD8 is the JPEG start-of-image marker.
				Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(photo).Take(2));
				var media = await Mvx.IoCProvider.Resolve<IMediaService>().GetByFileNameAsync(nom);
				// Each file has a media record tying it to the cow's country and official number.
				Assert.Equal(("FR", "3512345001"), (media.CodePaysAnimal, media.NumeroOfficiel));
			}
		}

		[Fact]
		public async Task PhotoEnVersionLegereRangeeDansLeCheptelDeLUtilisateur()
		{
			var ecran = await VersionLight();
			Allumer();
			Connecter(ecran);

			Appuyer(ecran, Resource.Id.Endoscope_PhotoButton);

			Assert.True(Attendre(() => Instrumentation.Toasts.Contains(AppResources.Endoscope_ImageEnregistree)));
			var nom = Path.GetFileName(Directory.GetFiles(Medias, "*.png").Single());
			// Without a cow, the name carries 9999999999 and the logged-in account where the cow
			// number would be.
			Assert.Matches(@"^\d{14}_9999999999_light@telradex\.test\.png$", nom);
			Assert.Equal("fc0e3ed4-0444-4232-a410-c3fdce397de6", (await Mvx.IoCProvider.Resolve<IMediaService>().GetByFileNameAsync(nom)).CheptelId);
		}

		[Fact]
		public async Task VideoDemarreeEtArreteeParLesBoutonsDonneUnMp4AvecSonMedia()
		{
			var ecran = await AvecVache();
			Allumer();
			Connecter(ecran);
			// The fragment's view is taken once; clicks on it are run on the main thread.
			var vue = ((EndoscopeFragment)MvxAndroidViewPresenter.ViewFor(ecran)).View;

			Instrumentation.RunOnMainThread(() => vue.FindViewById<IconButton>(Resource.Id.Endoscope_SaveVideoButtonRight).PerformClick()); // droitier
			Assert.True(ecran.IsRecording);
			// VLC transcode le flux MJPEG : les images arrivent dans le fichier après la mise en tampon
			Assert.True(Attendre(() => Directory.GetFiles(Medias, "*.mp4").Any(o => new FileInfo(o).Length > 0), 20));
			Instrumentation.RunOnMainThread(() => vue.FindViewById<DynamicImageView>(Resource.Id.Endoscope_CameraSwitchButton).PerformLongClick());

			Assert.False(ecran.IsRecording);
			var video = Assert.Single(Directory.GetFiles(Medias, "*.mp4"));
			Assert.Matches(@"^\d{14}_3512345001\.mp4$", Path.GetFileName(video));
			Assert.True(new FileInfo(video).Length > 1000);
			Assert.NotNull(await Mvx.IoCProvider.Resolve<IMediaService>().GetByFileNameAsync(Path.GetFileName(video)));
		}

		[Fact]
		public async Task NiveauxDeBatterieDuTelephoneEtDeLEndoscope()
		{
			var ecran = await VersionLight();
			var (telephone, endo, niveau) = (Widget<TextView>(ecran, Resource.Id.Endoscope_BatteriePhone),
				Widget<View>(ecran, Resource.Id.Endoscope_BatterieEndoscope), Widget<TextView>(ecran, Resource.Id.Endoscope_NiveauEndoscope));
			// The phone's level is shown from the start and is parsed back as a decimal to
			// compare.
			Assert.Equal(AndroidDevice.BatteryLevel, decimal.Parse(telephone.Text));
			Assert.Equal(ViewStates.Gone, endo.Visibility); // niveau inconnu
			Allumer(75);
			Connecter(ecran);

			// 75 is the level passed to Allumer, shown once connected.
			Assert.True(Attendre(() => niveau.Text == "75" && endo.Visibility == ViewStates.Visible));
			Assert.Equal(ViewStates.Visible, niveau.Visibility); // pas en charge
			// L'application en arrière-plan, l'endoscope éteint : niveau inconnu
			Instrumentation.MoveToBackground();
			endoscope.Dispose();
			Assert.True(Attendre(() => endo.Visibility == ViewStates.Gone && niveau.Text == ""));
		}

		// Compte les recherches de réseaux Wi-Fi
		private class Recherches : BroadcastReceiver
		{
			public int Nombre;
			public override void OnReceive(Context context, Intent intent) => Nombre++;
		}

		[Fact]
		public async Task WifiScanListeLesEndoscopesGardeLaCleSaisieEtSeConnecte()
		{
			var ecran = await VersionLight();
			// With location off, Retry shows the location-disabled alert; location is switched
			// back on for the rest of the test.
			AndroidDevice.GpsEnabled = false;
			Relancer(ecran);
			Assert.Contains("[alert] " + AppResources.LocalisationNonActive, UserDialogs.Shown);
			AndroidDevice.GpsEnabled = true;

			// Android 9 : aucun Wi-Fi enregistré, deux endoscopes et la maison à portée
			AndroidDevice.SdkInt = 28;
			// A second endoscope and a home network are in range; the scan is expected to list two
			// rows, so the home network is left out.
			AndroidDevice.AddAccessPoint("TELRADEX_0077", "cle-endo-77");
			AndroidDevice.AddAccessPoint("Maison", "maison-wifi");
			Allumer();
			// La connexion à l'endoscope, ouverte depuis les paramètres
			View OuvrirWifi()
			{
				TestApp.Vue(TestApp.Ecran<ParametresViewModel>()).FindViewById(Resource.Id.Parametres_GererConnexion).PerformClick();
				return TestApp.Vue(TestApp.Ecran<WifiScanViewModel>());
			}
			await TestApp.OuvrirMenu<ParametresViewModel>(AppResources.Parametres_Titre);
			var vue = OuvrirWifi();
			var (connecte, reseaux) = (vue.FindViewById(Resource.Id.WifiScan_Connecte), vue.FindViewById<ViewGroup>(Resource.Id.WifiScan_Reseaux));
			// Finds the endoscope's row by name, or null while the list does not have it yet.
			View Ligne() => Enumerable.Range(0, reseaux.ChildCount).Select(reseaux.GetChildAt).SingleOrDefault(o => o.FindViewById<TextView>(Resource.Id.WifiScanItem_Ssid).Text == Ssid);
			Assert.Equal(ViewStates.Gone, connecte.Visibility);

			// La recherche liste les endoscopes (sa propre tentative, sans clé, est refusée) ; la clé saisie connecte
			vue.FindViewById(Resource.Id.WifiScan_Connexion).PerformClick();
			Assert.True(Attendre(() => reseaux.ChildCount == 2 && Ligne() != null));
			// The key is queued for the prompt that touching the row opens.
			UserDialogs.Answers.Enqueue(Cle);
			Ligne().PerformClick();

			Assert.Equal($"{{\"{Ssid}\":\"{Cle}\"}}", Preferences.Get("endoscopes", null));
			Assert.True(Attendre(() => connecte.Visibility == ViewStates.Visible && Ligne().FindViewById(Resource.Id.WifiScanItem_Connecte).Visibility == ViewStates.Visible));
			Assert.Equal(Ssid, AndroidDevice.CurrentSsid);

			// De retour sur l'endoscope (par les paramètres), « Réessayer » le trouve sur son Wi-Fi : l'image arrive
			Instrumentation.PressBack();
			Instrumentation.PressBack();
			Assert.Same(ecran, MvxAndroidViewPresenter.Current);
			Relancer(ecran);
			var image = Widget<DynamicImageView>(ecran, Resource.Id.Endoscope_CameraSwitchButton);
			Assert.True(Attendre(() => (image.Drawable as BitmapDrawable)?.Bitmap.Width > 0));

			// Sur l'écran Wi-Fi de nouveau, le bouton déconnecte, et la déconnexion tient
			await TestApp.OuvrirMenu<ParametresViewModel>(AppResources.Parametres_Titre);
			vue = OuvrirWifi();
			vue.FindViewById(Resource.Id.WifiScan_Connexion).PerformClick();
			// A 10 s wait, then a final check: the phone stayed off the network, so nothing
			// reconnected it in the meantime.
			await Task.Delay(10000);
			Assert.True(Attendre(() => vue.FindViewById(Resource.Id.WifiScan_Deconnecte).Visibility == ViewStates.Visible && AndroidDevice.CurrentSsid == null, 0));

			// Deux appuis sur le bouton relancent la recherche : une seule toutes les 5 s
			var recherches = new Recherches();
			// Scan-results broadcasts are counted from here on, so earlier scans do not count.
			Application.Context.RegisterReceiver(recherches, new IntentFilter(WifiManager.ScanResultsAvailableAction));
			vue.FindViewById(Resource.Id.WifiScan_Connexion).PerformClick();
			vue.FindViewById(Resource.Id.WifiScan_Connexion).PerformClick();
			// 7 s is longer than the 5 s spacing, so a second scan would have had time to run.
			await Task.Delay(7000);
			Assert.True(Attendre(() => recherches.Nombre == 1, 0));
			Application.Context.UnregisterReceiver(recherches);
		}
	}
}
