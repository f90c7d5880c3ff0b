/*
 * Drives login, manual and background synchronisation, reset and notifications through the app's
 * own views, against the server that TestApp starts once on a free local port. Each test begins on
 * a new device, usually through TestApp.Connecter, so the phone database starts empty, while the
 * server database in DossierServeur is shared by all tests. For this reason tests use random or
 * restored data and undo their server changes. Synchroniser opens the synchronisation screen from
 * the settings menu, taps the button and polls Synchronizing through Attendre. Telephone and
 * Serveur give the phone and server databases, and tests clear the phone context's change tracker
 * before re-reading rows that app code has updated. Some tests change
 * configuration.Synchronisation.Url while a run is in progress, from PropertyChanged and
 * CollectionChanged handlers, so that only the steps after a chosen point lose the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Views;
using Android.Widget;
using Microsoft.EntityFrameworkCore;
using MvvmCross;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Plugin.Connectivity;
using TelraDex.Core.Services;
using TelraDex.Core.ViewModels;
using TelraDex.Db;
using TelraDex.Droid;
using TelraDex.Droid.BackgroundServices;
using TelraDex.Droid.Views.Activities;
using TelraDex.Dto;
using TelraDex.Resources;
using TelraDex.Server;
using TelraDex.Service.Animal;
using TelraDex.Service.Cheptel;
using TelraDex.Service.IA;
using TelraDex.Service.Media;
using TelraDex.Service.Taureau;
using TelraDex.Service.TaureauCheptel;
using Xamarin.Essentials;
using Xunit;

namespace TelraDex.Tests
{
	/// <summary>
	/// Connexion, synchronisations manuelle et en tâche de fond, réinitialisation et notifications, contre le serveur de remplacement.
	/// </summary>
	public class SynchronisationTests
	{
		/// <summary>
		/// Resolves from the running app's MvvmCross container, so tests use the same service
		/// instances as the screens.
		/// </summary>
		private static T Service<T>() where T : class => Mvx.IoCProvider.Resolve<T>();

		/// <summary>
		/// Resolved on each access. Find returns an already tracked entity without querying, so
		/// tests call ChangeTracker.Clear first to read a state written by the app since.
		/// </summary>
		private static TelraDexContext Telephone => Service<TelraDexContext>();

		/// <summary>
		/// Opens a new context on the server database file each time, and every caller disposes it
		/// with using.
		/// </summary>
		private static TelraDexContext Serveur() => ServerDb.Open(Path.Combine(TestApp.DossierServeur, "telradex-server.db"));

		/// <summary>L'écran de synchronisation ouvert depuis les paramètres, puis un appui sur "Synchroniser", jusqu'à la fin de la synchronisation.</summary>
		private static async Task<SynchronisationViewModel> Synchroniser()
		{
			var ecran = await OuvrirSynchronisation();
			Appuyer(ecran, Resource.Id.Synchro_Synchroniser);
			await Attendre(() => !ecran.Synchronizing);
			return ecran;
		}

		private static async Task<SynchronisationViewModel> OuvrirSynchronisation()
		{
			// OuvrirMenu opens the drawer of the main screen, so a synchronisation activity left
			// open by an earlier call is closed first.
			if (Instrumentation.Current is SynchronisationActivity)
				Instrumentation.PressBack(); // retour à l'écran principal
			// OuvrirMenu waits until the settings view model is shown before the tap is made in
			// its view.
			Appuyer(await TestApp.OuvrirMenu<ParametresViewModel>(AppResources.Parametres_Titre), Resource.Id.Parametres_Synchroniser);
			return TestApp.Ecran<SynchronisationViewModel>();
		}

		private static void Appuyer(IMvxViewModel ecran, int id) => TestApp.Vue(ecran).FindViewById(id).PerformClick();

		/// <summary>
		/// Returns the child views in display order. Used both for spinner entries and for list
		/// rows.
		/// </summary>
		private static List<View> Lignes(ViewGroup liste) => Enumerable.Range(0, liste.ChildCount).Select(liste.GetChildAt).ToList();

		/// <summary>Le rapport de la dernière étape, tel que la liste des étapes le montre.</summary>
		private static string Rapport(SynchronisationViewModel ecran)
		{
			// Running an empty action on the main thread returns once that thread has finished its
			// current work, so the step rows are laid out before they are read.
			Instrumentation.RunOnMainThread(() => { }); // la liste des étapes mise en page
			var etapes = TestApp.Vue(ecran).FindViewById<ViewGroup>(Resource.Id.Synchro_Etapes);
			return etapes.GetChildAt(etapes.ChildCount - 1).FindViewById<TextView>(Resource.Id.SynchroEtape_Rapport).Text;
		}

		private static async Task Attendre(Func<bool> condition)
		{
			// Polls at most 300 times, 100 ms apart, so about 30 seconds. The final assertion
			// fails the test if the condition still does not hold.
			for (int i = 0; i < 300 && !condition(); i++)
				await Task.Delay(100);
			Assert.True(condition());
		}

		/// <summary>Une IA en attente pour la première vache du cheptel FR 35123456, ou celle qui porte ce numéro.</summary>
		private static async Task<IADto> NouvelleIA(string numero = null)
		{
			// Single requires the phone to hold exactly one herd numbered 35123456. With numero
			// null, First takes the herd's first cow. Otherwise it takes the cow with that
			// official number, and throws if there is none.
			var cheptel = Telephone.Cheptels.Single(o => o.Numero == "35123456");
			var vache = Telephone.Animaux.First(o => o.CheptelId == cheptel.Id && (numero == null || o.NumeroOfficiel == numero));
			// The IA is saved through the app's service in state EN_EnAttente, with a fixed bull
			// number. The returned DTO's Id is then used to find the row on both sides.
			return await Service<IIAService>().SaveAsync(new IADto { Id = Guid.NewGuid().ToString(), CheptelId = cheptel.Id, CodePaysAnimal = "FR", NumeroOfficielAnimal = vache.NumeroOfficiel,
				NomAnimal = vache.Nom, CodePaysTaureau = "FR", NumeroOfficielTaureau = "2997001234", NomTaureau = "JOCKO", CodeEtat = "EN_EnAttente", CodeSexage = "NonSexe", DateIA = DateTime.Now, DateMaj = DateTime.Now });
		}

		[Fact]
		public async Task ConnexionRefuseLeMauvaisMotDePasseEtLeChampVideAvantDeTelechargerLUtilisateur()
		{
			// A wrong password ends on the login screen with an incorrect-password alert.
			var ecran = (LoginViewModel)await TestApp.Connecter("eleveur@telradex.test", "mauvais");
			Assert.Contains($"[alert] {AppResources.LoginMdPIncorrect}", UserDialogs.Shown);

			UserDialogs.Reset();
			// A password made only of a space is rejected with exactly one alert, the same
			// message, recorded after the dialog log was cleared.
			TestApp.Vue(ecran).FindViewById<EditText>(Resource.Id.Login_MotDePasse).Text = " ";
			TestApp.Vue(ecran).FindViewById(Resource.Id.Login_Connexion).PerformClick();
			Assert.Equal(new[] { $"[alert] {AppResources.LoginMdPIncorrect}" }, UserDialogs.Shown);

			await TestApp.Identifier("eleveur@telradex.test", "vache2024");
			Assert.IsType<MainViewModel>(TestApp.Ecran<MainViewModel>());
			Assert.Equal("eleveur@telradex.test", Preferences.Get("login", null));
			// These preferences and rows come from the server once login succeeds: two herds and
			// five animals for this user.
			Assert.False(Preferences.Get("isVersionLight", true));
			Assert.Equal("15", Preferences.Get("FRAMERATE", null));
			Assert.Equal("eleveur@telradex.test", Telephone.Utilisateurs.Single().Login);
			Assert.Equal(new[] { "22654321", "35123456" }, Telephone.Cheptels.Select(o => o.Numero).OrderBy(o => o));
			Assert.Equal(5, Telephone.Animaux.Count());
		}

		[Fact]
		public async Task SynchronisationManuelleTelechargeEtEnvoieTout()
		{
			await TestApp.Connecter();
			var cheptel = Telephone.Cheptels.Single(o => o.Numero == "35123456");
			var ia = await NouvelleIA();
			// A random nine-digit number keeps the local bull and the media names from clashing
			// with rows left in the shared server database by earlier runs.
			string numero = new Random().Next(100000000, 999999999).ToString();
			await Service<ITaureauService>().AddAsync(new TaureauDto { Nom = "LOCAL", NumeroOfficiel = numero, PaysId = ServerDb.FR, PaysUtilisationId = ServerDb.FR, Race = "66", Local = true }, cheptel.Id);
			var local = Telephone.Taureaux.Single(o => o.NumeroOfficiel == numero);
			await Service<ITaureauCheptelService>().CreateTaureauFavoris(local.Id, cheptel.Id);
			// The media name is built from a timestamp to the second, followed by FR and the bull
			// number. The video below reuses the same name with another extension.
			string photo = $"{DateTime.Now:yyyyMMddHHmmss}_FR{numero}.png";
			File.WriteAllBytes(Path.Combine(Service<FileSystemService>().DossierMedias, photo), new byte[] { 1, 2, 3 });
			var media = await Service<IMediaService>().AddAsync(new MediaDto(photo, cheptel.Id, "FR", numero));
			await Service<IMediaService>().UpdateMediaNoteAsync(media.Id, "chaleurs"); // commentée avant son premier envoi
			string video = Path.ChangeExtension(photo, ".mp4"); // filmée dans la même seconde
			File.WriteAllBytes(Path.Combine(Service<FileSystemService>().DossierMedias, video), new byte[] { 4, 5, 6 });
			// Two media files with the same base name are queued, which is why the media step is
			// expected to report "2/2".
			await Service<IMediaService>().AddAsync(new MediaDto(video, cheptel.Id, "FR", numero));

			var ecran = await Synchroniser();

			Assert.DoesNotContain(ecran.SynchroSteps, o => o.Etat == AppResources.Synchro_Erreur);
			Assert.Equal(AppResources.Synchro_Succes, Rapport(ecran));
			Assert.Equal("2/2", ecran.SynchroSteps.Single(o => o.Title == AppResources.Synchro_EnvoiMedias).Etat);
			// Lower bounds are used because the server is shared, and other tests may have added
			// bulls or herd complements to it.
			Assert.True(Telephone.Taureaux.Count() >= 8);
			Assert.Equal(4, Telephone.RefRace.Count());
			var race = Telephone.RefRace.Single(o => o.IdRace == "56");
			Assert.Equal(("Montbéliarde", "MO"), (race.Libelle, race.LibelleCourt));
			Assert.True(Telephone.TaureauxCheptelComplement.Count() >= 3);
			using (var serveur = Serveur())
			{
				// After a successful run, the server holds the IA as sent, the local bull with its
				// Local flag and its favourite link, and the photo with its herd and note.
				Assert.Equal("EN_Envoye", serveur.IAs.Find(ia.Id).CodeEtat);
				Assert.True(serveur.Taureaux.Single(o => o.NumeroOfficiel == numero).Local);
				Assert.True(serveur.TaureauxCheptelComplement.Single(o => o.IdTaureau == local.Id).IsFavori);
				var recu = serveur.Medias.Single(o => o.NomFichier == photo);
				Assert.Equal((cheptel.Id, "chaleurs"), (recu.CheptelId, recu.Note));
			}
			Assert.True(File.Exists(Path.Combine(TestApp.DossierServeur, "medias", photo)));
			Assert.True(File.Exists(Path.Combine(TestApp.DossierServeur, "medias", video)));
			// The run also uploads a device-info log into a server folder named after the user's
			// login.
			Assert.Contains(Directory.GetFiles(Path.Combine(TestApp.DossierServeur, "logs", "eleveur@telradex.test")), o => o.EndsWith("DeviceInfo.txt"));
			Assert.True((await Service<IMediaService>().GetByFileNameAsync(photo)).Envoye);

			// Une capture de la veille que le serveur refuse (il tient déjà un média de ce nom) : elle reste à envoyer
			string refusee = $"{DateTime.Now.AddDays(-1):yyyyMMddHHmmss}_FR{numero}.png";
			File.WriteAllBytes(Path.Combine(Service<FileSystemService>().DossierMedias, refusee), new byte[] { 7, 8, 9 });
			await Service<IMediaService>().AddAsync(new MediaDto(refusee, cheptel.Id, "FR", numero));
			using (var serveur = Serveur())
			{
				serveur.Medias.Add(new TelraDex.Entity.Media { Id = Guid.NewGuid().ToString(), NomFichier = refusee, CheptelId = cheptel.Id });
				serveur.SaveChanges();
			}
			await Synchroniser();
			// The first run sent the IA. This second run brings back the server's decision,
			// EN_Valide, and leaves the refused media marked as not sent.
			Telephone.ChangeTracker.Clear();
			Assert.Equal("EN_Valide", Telephone.IAs.Find(ia.Id).CodeEtat);
			Assert.False((await Service<IMediaService>().GetByFileNameAsync(refusee)).Envoye);
		}

		[Fact]
		public async Task IARefuseeParLeServeurMontreeEnErreurPuisIgnoree()
		{
			await TestApp.Connecter();
			var cheptel = await Service<ICheptelService>().GetAsync("FR", "35123456");
			// The cow exists only on the phone, so the IA naming it is the one the server rejects.
			await Service<IAnimalService>().AddAsync(new AnimalDto { Nom = "VIOLETTE", NumeroOfficiel = "3512345099", NumeroTravail = "5099", PaysId = ServerDb.FR, CheptelId = cheptel.Id }, cheptel.Id, DateTime.Today);
			var refusee = await NouvelleIA("3512345099"); // vache créée sur le téléphone : le serveur ne la connaît pas
			var validee = await NouvelleIA();

			await Synchroniser();
			var ecran = await Synchroniser(); // le serveur a décidé entre les deux
			// The validation step reports OK even though one IA came back in error.
			Assert.Equal(AppResources.Ok, ecran.SynchroSteps.Single(o => o.Title == AppResources.Synchro_ValidationIA).Etat);
			Telephone.ChangeTracker.Clear();
			Assert.Equal("EN_Valide", Telephone.IAs.Find(validee.Id).CodeEtat);
			Assert.Equal(4, Telephone.RefLibelleErreurNotif.Count()); // le libellé de l'erreur dans chaque langue

			// De retour sur l'écran principal, la liste des IA du cheptel, filtrée sur celles en erreur
			Instrumentation.PressBack();
			var liste = await TestApp.OuvrirMenu<ListeIAViewModel>(AppResources.ListeIA_Titre);
			var vue = TestApp.Vue(liste);
			var cheptels = vue.FindViewById<MvxSpinner>(Resource.Id.ListeIA_Cheptel);
			await Attendre(() => Lignes(cheptels).Any(o => (o as TextView)?.Text == "35123456")); // la liste rechargée après la synchronisation
			cheptels.SetSelection(Lignes(cheptels).FindIndex(o => ((TextView)o).Text == "35123456"));
			// The error filter, applied to the selected herd, must leave only the rejected IA for
			// VIOLETTE.
			Appuyer(liste, Resource.Id.ListeIA_EnErreur);
			var lignes = vue.FindViewById<ViewGroup>(Resource.Id.ListeIA_RecyclerView);
			await Attendre(() => lignes.ChildCount == 1 && liste.IAs.Single().NomAnimal == "VIOLETTE");
			Assert.Equal(AppResources.EtatNotif_EnErreur, lignes.GetChildAt(0).FindViewById<TextView>(Resource.Id.ListeIAItem_Etat).Text);

			// Ouverte : le libellé de l'erreur, puis « Ignorer l'erreur » et l'enregistrement
			lignes.GetChildAt(0).PerformClick();
			var saisie = TestApp.Ecran<SaisieIAViewModel>();
			var erreur = TestApp.Vue(saisie).FindViewById<TextView>(Resource.Id.SaisieIA_Erreur);
			await Attendre(() => erreur.Text == "Vache absente de ce cheptel" && erreur.Visibility == ViewStates.Visible);
			Appuyer(saisie, Resource.Id.SaisieIA_IgnorerErreur);
			// Ignoring the error and saving makes the row leave the filtered list, and stores the
			// state as EN_Ignore.
			Appuyer(saisie, Resource.Id.SaisieIA_Enregistrer);
			await Attendre(() => lignes.ChildCount == 0);
			Telephone.ChangeTracker.Clear();
			Assert.Equal("EN_Ignore", Telephone.IAs.Find(refusee.Id).CodeEtat);
			using (var serveur = Serveur()) // le serveur est commun aux tests : l'erreur n'y reste pas
				serveur.IAs.Where(o => o.Id == refusee.Id).ExecuteDelete();
		}

		[Fact]
		public async Task SynchronisationSansCheptelPuisServeurArrete()
		{
			// This user has no herd, and a run with nothing to download still ends with the
			// success report.
			await TestApp.Connecter("light@telradex.test", "light2024");
			var ecran = await Synchroniser();
			Assert.Equal(AppResources.Synchro_Succes, ecran.SynchroSteps.Last().Rapport);

			// Serveur arrêté : la connexion échoue, rien d'autre n'est tenté et la date de synchronisation ne bouge pas
			var date = ecran.DateDerniereSynchro;
			var configuration = Service<ContextService>().Configuration;
			// The test expects this address to refuse connections, so the run fails at its first
			// step.
			configuration.Synchronisation.Url = "http://127.0.0.1:9";
			Appuyer(ecran, Resource.Id.Synchro_Synchroniser);
			await Attendre(() => !ecran.Synchronizing);
			// Exactly one step is listed: after the failed connection, no other step is attempted.
			Assert.Equal(AppResources.Synchro_Erreur, ecran.SynchroSteps.Single().Etat);
			Assert.Equal(date, ecran.DateDerniereSynchro);

			// Serveur joint puis perdu : des téléchargements échouent, et aucune des deux dates de synchronisation ne bouge
			configuration.Synchronisation.Url = TestApp.UrlServeur;
			// Each time the step list is replaced, a handler is attached to the new list. Once a
			// second step is added, the URL is switched to the refused address, so the connection
			// step succeeds and later downloads fail.
			ecran.PropertyChanged += (o, e) =>
			{
				if (e.PropertyName == nameof(ecran.SynchroSteps) && ecran.SynchroSteps != null)
					ecran.SynchroSteps.CollectionChanged += (o2, e2) => { if (ecran.SynchroSteps.Count > 1) configuration.Synchronisation.Url = "http://127.0.0.1:9"; };
			};
			Appuyer(ecran, Resource.Id.Synchro_Synchroniser);
			await Attendre(() => !ecran.Synchronizing);
			Assert.Equal(AppResources.Ok, ecran.SynchroSteps[0].Etat);
			Assert.Contains(ecran.SynchroSteps, o => o.Title == AppResources.Synchro_Taureaux && o.Etat == AppResources.Synchro_Erreur);
			Assert.Equal(date, ecran.DateDerniereSynchro);
			// Both the screen's date and the stored user-data date keep the value they had before
			// the failed runs.
			Assert.Equal(date, Preferences.Get("dateDerniereSynchroUserData", DateTime.MinValue));
		}

		[Fact]
		public async Task IANonRecueParLeServeurResteARenvoyerPuisPart()
		{
			await TestApp.Connecter();
			var ia = await NouvelleIA();
			var ecran = await OuvrirSynchronisation();

			// Réseau absent à l'appui, revenu aussitôt : le serveur répond, pas au client créé à l'appui, qui envoie les IA
			var configuration = Service<ContextService>().Configuration;
			// The URL is refused at the moment of the tap and restored as soon as the first step
			// is added. The IA upload fails, as the comment above explains, and the IA is marked
			// EN_Renvoyer.
			configuration.Synchronisation.Url = "http://127.0.0.1:9";
			ecran.PropertyChanged += (o, e) =>
			{
				if (e.PropertyName == nameof(ecran.SynchroSteps) && ecran.SynchroSteps != null)
					ecran.SynchroSteps.CollectionChanged += (o2, e2) => configuration.Synchronisation.Url = TestApp.UrlServeur;
			};
			Appuyer(ecran, Resource.Id.Synchro_Synchroniser);
			await Attendre(() => !ecran.Synchronizing);
			Assert.Equal(AppResources.Synchro_Erreur, ecran.SynchroSteps.Single(o => o.Title == AppResources.Synchro_EnvoiIAs).Etat);
			Telephone.ChangeTracker.Clear();
			Assert.Equal("EN_Renvoyer", Telephone.IAs.Find(ia.Id).CodeEtat);

			// A normal second run sends the IA waiting to be resent, and the server then holds it
			// as EN_Envoye.
			await Synchroniser();
			using (var serveur = Serveur())
				Assert.Equal("EN_Envoye", serveur.IAs.Find(ia.Id).CodeEtat);
		}

		[Fact]
		public async Task ReinitialiserEffaceVachesEtTaureauxPuisRetelechargeTout()
		{
			await TestApp.Connecter();
			var ecran = await Synchroniser();
			// The counts after a full run are kept, to compare with the counts after the reset.
			int vaches = Telephone.Animaux.Count(), taureaux = Telephone.Taureaux.Count();
			var avant = ecran.DateDerniereSynchro;
			// Deleting every animal locally makes it possible to see whether the reset downloads
			// them again.
			await Service<IAnimalService>().DeleteAllAsync();

			// Annuler : rien n'est téléchargé
			var date = TestApp.Vue(ecran).FindViewById<TextView>(Resource.Id.Synchro_DateDerniereSynchro);
			string avantTexte = date.Text;
			// No dialog answer is queued before this tap. The assertions expect nothing downloaded
			// and the displayed date unchanged.
			Appuyer(ecran, Resource.Id.Synchro_Reinit);
			Assert.Equal(0, Telephone.Animaux.Count());
			Assert.Equal(avantTexte, date.Text);

			// The queued true answers the confirmation dialog, so the reset runs and downloads
			// everything again.
			UserDialogs.Answers.Enqueue(true);
			Appuyer(ecran, Resource.Id.Synchro_Reinit);
			// A later synchronisation date together with Synchronizing false marks the end of the
			// reset run.
			await Attendre(() => ecran.DateDerniereSynchro > avant && !ecran.Synchronizing);
			Assert.Equal(AppResources.Synchro_Succes, Rapport(ecran));
			Assert.Equal(vaches, Telephone.Animaux.Count());
			Assert.Equal(taureaux, Telephone.Taureaux.Count());
		}

		[Fact]
		public async Task SynchronisationEnTacheDeFondApresUnJourQuandLApplicationEstEnArrierePlan()
		{
			await TestApp.Connecter();
			var service = Instrumentation.Services.OfType<SynchroBackgroundService>().Single();
			var ia = await NouvelleIA();
			// Connectivity is forced as connected during the background runs and cleared in
			// finally, so later tests see the real state.
			CrossConnectivity.IsConnectedOverride = true;
			try
			{
				// Au premier plan, même sur l'écran de synchronisation (une autre activité de l'application) : rien
				await OuvrirSynchronisation();
				// While the app is in the foreground, even on another of its activities, the start
				// command does not synchronise and "showErrorSynchro" stays unset.
				service.OnStartCommand(null, 0, 2);
				await Task.Delay(500);
				Assert.False(Preferences.ContainsKey("showErrorSynchro"));

				Instrumentation.MoveToBackground();
				service.OnStartCommand(null, 0, 3);
				// In the background, the same command runs a synchronisation. The end is detected
				// by the stored flag together with the service's static Synchronizing being false.
				await Attendre(() => Preferences.ContainsKey("showErrorSynchro") && !SynchroBackgroundService.Synchronizing);
			}
			finally
			{
				CrossConnectivity.IsConnectedOverride = null;
			}
			var fin = Instrumentation.Notifications.Last();
			Assert.Equal(AppResources.Synchro_Succes, fin.Text);
			Assert.Contains(Instrumentation.Notifications, o => o.Text == AppResources.Synchro_EnvoiIAs);
			// Zero whole days between now and the stored date means the background run recorded
			// its date.
			Assert.Equal(0, (DateTime.Now - Preferences.Get("dateDerniereSynchro", DateTime.MinValue)).Days);
			using (var serveur = Serveur())
				Assert.Equal("EN_Envoye", serveur.IAs.Find(ia.Id).CodeEtat);

			// La notification ouvre l'écran de synchronisation avec les étapes de la tâche de fond
			Instrumentation.MoveToForeground();
			// The final notification's intent opens the synchronisation activity, shows the
			// background run's steps and removes "showErrorSynchro".
			fin.Notification.ContentIntent.Send();
			Assert.IsType<SynchronisationActivity>(Instrumentation.Current);
			Assert.Equal(AppResources.Synchro_Succes, TestApp.Ecran<SynchronisationViewModel>().SynchroSteps.Last().Rapport);
			Assert.False(Preferences.ContainsKey("showErrorSynchro"));
		}

		[Fact]
		public async Task SynchronisationEnTacheDeFondSurAndroid7PuisEtapeEnErreurGardeLaDate()
		{
			// The device is set up by hand because Lancer resets AndroidDevice, which would undo
			// SdkInt if it were set before launching.
			TestApp.NouvelAppareil(("langue", "fr"), ("infoslegales", true));
			TestApp.Lancer();
			// With SdkInt set to 25, the background run must still post its success notification.
			Android.OS.AndroidDevice.SdkInt = 25; // Android 7.1 : pas de canal de notification
			await TestApp.Identifier("eleveur@telradex.test", "vache2024");
			var service = Instrumentation.Services.OfType<SynchroBackgroundService>().Single();
			CrossConnectivity.IsConnectedOverride = true;
			Instrumentation.MoveToBackground();
			try
			{
				service.OnStartCommand(null, 0, 2);
				await Attendre(() => Preferences.ContainsKey("showErrorSynchro") && !SynchroBackgroundService.Synchronizing);
				Assert.Equal(AppResources.Synchro_Succes, Instrumentation.Notifications.Last().Text);

				// Un jour plus tard, le serveur ne donne pas les races : la date reste celle de la synchronisation précédente
				var date = DateTime.Now.AddDays(-2);
				Preferences.Set("dateDerniereSynchro", date);
				Preferences.Remove("showErrorSynchro");
				using (var serveur = Serveur())
					serveur.Database.ExecuteSqlRaw("ALTER TABLE RefRace RENAME TO RefRaceHorsService");
				try
				{
					service.OnStartCommand(null, 0, 3);
					await Attendre(() => Preferences.ContainsKey("showErrorSynchro") && !SynchroBackgroundService.Synchronizing);
				}
				finally
				{
					using (var serveur = Serveur())
						serveur.Database.ExecuteSqlRaw("ALTER TABLE RefRaceHorsService RENAME TO RefRace");
				}
				// One failed step gives the "with errors" text with a count of 1, and the stored
				// date keeps its backdated value.
				Assert.Equal(string.Format(AppResources.Synchro_AvecErreurs, 1), Instrumentation.Notifications.Last().Text);
				Assert.Equal(date, Preferences.Get("dateDerniereSynchro", DateTime.MinValue));
			}
			finally
			{
				CrossConnectivity.IsConnectedOverride = null;
			}
		}

		[Fact]
		public async Task NotificationsDIAEnregistreeEtDeModificationsASynchroniser()
		{
			await TestApp.Connecter();
			await Synchroniser();
			// Going back from the synchronisation screen returns to the screen that selects an
			// animal.
			Instrumentation.PressBack();
			// Une vache choisie, puis une IA ajoutée depuis la liste des IA : le taureau trouvé en tapant son numéro, « Enregistrer »
			var selection = TestApp.Ecran<AnimalSelectionViewModel>();
			var cheptels = TestApp.Vue(selection).FindViewById<MvxSpinner>(Resource.Id.AnimalSelection_Cheptel);
			await Attendre(() => Lignes(cheptels).Any(o => (o as TextView)?.Text == "35123456")); // la liste rechargée après la synchronisation
			cheptels.SetSelection(Lignes(cheptels).FindIndex(o => ((TextView)o).Text == "35123456"));
			// The queued answer picks the select action in the dialog opened by tapping a cow.
			UserDialogs.Answers.Enqueue(AppResources.Selectionner);
			TestApp.Vue(selection).FindViewById<ViewGroup>(Resource.Id.AnimalSelection_Liste).GetChildAt(0).PerformClick();
			Appuyer(await TestApp.OuvrirMenu<ListeIAViewModel>(AppResources.ListeIA_Titre), Resource.Id.ListeIA_AddButton);
			var saisie = TestApp.Ecran<SaisieIAViewModel>();
			Appuyer(saisie, Resource.Id.SaisieIA_TaureauRecherche);
			var taureau = TestApp.Vue(saisie).FindViewById<MvxAppCompatAutoCompleteTextView>(Resource.Id.SaisieIA_TaureauSaisie);
			taureau.Text = "2997001234";
			// Typing the bull number fills the autocomplete list, and its first suggestion is
			// chosen.
			taureau.DropDown.GetChildAt(0).PerformClick();
			Appuyer(saisie, Resource.Id.SaisieIA_Enregistrer);
			// Saving the IA posts a notification, whose text carries the count (1) and whose
			// Number is 1.
			await Attendre(() => Instrumentation.Notifications.Any(o => o.Title == AppResources.Notif_IA_Titre));

			var ia = Instrumentation.Notifications.Last();
			Assert.Equal($"{AppResources.Notif_IA_Texte} (1)", ia.Text);
			Assert.Equal(1, ia.Notification.Number);
			Assert.Contains(ContextService.messages, o => o.typeNotif == "IA");

			// Au-delà de 100 modifications, le texte sans nombre ; la synchronisation oublie les messages "Synchro"
			Service<IMvxMessenger>().Publish(new MessageNotif(this, 150, "Synchro"));
			Assert.Equal(AppResources.Notif_Synchro_Texte_SansNombre, Instrumentation.Notifications.Last().Text);
			Service<IMvxMessenger>().Publish(new MessageNotif(this, 3, "Synchro"));
			Assert.Equal(string.Format(AppResources.Notif_Synchro_Texte, 3), Instrumentation.Notifications.Last().Text);
			await Synchroniser();
			// After a run, no queued message of type "Synchro" remains.
			Assert.DoesNotContain(ContextService.messages, o => o.typeNotif == "Synchro");
		}
	}
}
