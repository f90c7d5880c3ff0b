/*
 * Drives the bull lists and the media gallery through their Android views as a user would. Each
 * test connects through TestApp, fills local data by synchronisation, service calls or files on
 * disk, and opens a screen from the menu. It then clicks, types and picks spinner rows, asserting
 * on the rendered rows and the stored data. Confirmation and text prompts are answered ahead of
 * time by queueing values on UserDialogs.Answers, and asynchronous refreshes are awaited by
 * polling a condition. The row helpers read ChildCount and GetChildAt, so they see only the child
 * views a list holds at that moment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using MvvmCross;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters;
using TelraDex.Core.Services;
using TelraDex.Core.Services.Synchronisation;
using TelraDex.Core.ViewModels;
using TelraDex.Droid;
using TelraDex.Droid.Views.Base;
using TelraDex.Dto;
using TelraDex.Resources;
using TelraDex.Service.Media;
using TelraDex.Service.Taureau;
using TelraDex.Service.TaureauCheptel;
using Xunit;

namespace TelraDex.Tests
{
	/// <summary>Les écrans des taureaux et de la galerie, menés comme l'utilisateur.</summary>
	public class BullsGalleryTests
	{
		/// <summary>
		/// Fr is the same value as ServerDb.FR, the country the seed fills in when none is given;
		/// the two herd ids are passed to media and favourite services as they stand.
		/// </summary>
		private const string Fr = "dd69007c-0510-4bf1-a198-d85198fcda48", Cheptel1 = "3025684b-6f36-4ba2-9c24-093f16ddc3b0", Cheptel2 = "8737449d-1a97-4916-800e-1aead74d0ba6";
		/// <summary>
		/// Bull ids used only as favourites in ConnecterAvecTaureaux.
		/// </summary>
		private const string Jocko = "85c5649a-fccc-4f4c-b1d8-5eb2da39359a", Majestic = "d080c7fd-dfbc-4303-a464-b885428c3b59", Kirchner = "3d43e15c-5da8-4485-b2fd-1e6fc06f7c16", Oscar = "a9b8038d-4e15-4a95-ab22-8082389347ae";

		/// <summary>
		/// Resolves from Mvx.IoCProvider, so it can only be used once TestApp.Connecter has run.
		/// </summary>
		private static T Service<T>() where T : class => Mvx.IoCProvider.Resolve<T>();

		private static async Task Attendre(Func<bool> condition)
		{
			// Polls up to 200 times with 50 ms pauses, about 10 seconds. The final Assert makes a
			// condition never met fail the test instead of falling through, so the condition may
			// run 201 times and must not change anything.
			for (int i = 0; i < 200 && !condition(); i++) await Task.Delay(50);
			Assert.True(condition());
		}

		/// <summary>Races et taureaux par la synchronisation ; les favoris (ceux du serveur partagé varient) ajoutés comme par l'utilisateur.</summary>
		private static async Task ConnecterAvecTaureaux(params (string taureau, string cheptel)[] favoris)
		{
			await TestApp.Connecter();
			var synchro = Service<SynchronisationService>();
			// Progress callbacks are not needed here, so one no-op instance serves both
			// synchronisations.
			Action<long?, long, double?> telechargement = (a, b, c) => { };
			await synchro.SynchroniseRacesAsync(null, telechargement, (a, b) => { });
			await synchro.SynchroniseTaureauxAsync(null, telechargement, (a, b) => { });
			// Each (bull, herd) pair goes through the same service call the add screen uses,
			// awaited one at a time.
			foreach (var (taureau, cheptel) in favoris)
				await Service<ITaureauCheptelService>().CreateTaureauFavoris(taureau, cheptel);
		}

		/// <summary>Photos et vidéo enregistrées comme par l'endoscope (fichier daté, ligne Media), puis la galerie.</summary>
		private static async Task<(GalerieViewModel, RecyclerView, string)> OuvrirGalerie()
		{
			await TestApp.Connecter();
			var dossier = Service<FileSystemService>().DossierMedias;
			// The same image bytes are written under every name below, the .mp4 one included.
			var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
			foreach (var (nom, cheptel) in new[] { ("20240301101500_3512345001.png", Cheptel1), ("20240301120000_2265432101.png", Cheptel2),
				("20240302090000_3512345001.png", Cheptel1), ("20240302093000_2265432101.mp4", Cheptel2), ("20240303080000_3512345003.png", Cheptel1) })
			{
				// Names are 14 timestamp digits, an underscore, then a 10-digit cow number, so
				// Substring(15, 10) skips 15 characters and takes exactly that number. The media
				// row is stored before the file is written.
				await Service<IMediaService>().AddAsync(new MediaDto(nom, cheptel, "FR", nom.Substring(15, 10)));
				File.WriteAllBytes(Path.Combine(dossier, nom), png);
			}
			// The gallery is opened only after all five rows and files exist, so its first load
			// sees them all.
			var ecran = await TestApp.OuvrirMenu<GalerieViewModel>(AppResources.Galerie_Titre);
			return (ecran, Widget<RecyclerView>(ecran, Resource.Id.Galerie_RecyclerView), dossier);
		}

		/// <summary>
		/// Looks the id up inside the view TestApp.Vue gives for that screen, not across the whole
		/// activity.
		/// </summary>
		private static T Widget<T>(MvvmCross.ViewModels.IMvxViewModel ecran, int id) where T : View => TestApp.Vue(ecran).FindViewById<T>(id);

		/// <summary>Ce que montre la galerie : "# " et la date ou la vache des en-têtes, le libellé des médias.</summary>
		private static string Textes(RecyclerView liste) => string.Join("|", Enumerable.Range(0, liste.ChildCount).Select(liste.GetChildAt)
			.Select(o => o.FindViewById<TextView>(Resource.Id.tvDate) is TextView entete ? "# " + entete.Text : o.FindViewById<TextView>(Resource.Id.galleryItem_caption).Text));

		/// <summary>Les lignes d'une liste ; le texte d'un de leurs champs.</summary>
		private static List<View> Lignes(ViewGroup liste) => Enumerable.Range(0, liste.ChildCount).Select(liste.GetChildAt).ToList();

		/// <summary>
		/// Joins with commas the text of one field from each row, in on-screen order.
		/// </summary>
		private static string Noms(ViewGroup liste, int champ) => string.Join(",", Lignes(liste).Select(o => o.FindViewById<TextView>(champ).Text));

		/// <summary>Choisit dans la liste déroulante la ligne qui commence par ce texte (un numéro de cheptel, de race).</summary>
		private static void Choisir(MvxSpinner liste, string debut) => liste.SetSelection(Lignes(liste).FindIndex(o => ((TextView)o).Text.StartsWith(debut)));

		/// <summary>
		/// Favourites are added for both herds, so switching the herd spinner must swap the list.
		/// </summary>
		[Fact]
		public async Task FavorisParCheptelRecherchesTriesEtRetires()
		{
			// Three favourites in the first herd and one in the second.
			await ConnecterAvecTaureaux((Jocko, Cheptel1), (Kirchner, Cheptel1), (Oscar, Cheptel1), (Majestic, Cheptel2));
			var ecran = await TestApp.OuvrirMenu<ListeTaureauxViewModel>(AppResources.Synchro_Taureaux);
			var liste = Widget<MvxRecyclerView>(ecran, Resource.Id.ListeTaureaux_RecyclerView);
			// The local function hides the static helper of the same name, so the helper is called
			// through the class name.
			string Noms() => BullsGalleryTests.Noms(liste, Resource.Id.ListeTaureauxItem_Nom);

			var cheptels = Widget<MvxSpinner>(ecran, Resource.Id.ListeTaureaux_Cheptel);
			// Herds are picked by the prefix of their number; if no row starts with it, FindIndex
			// gives -1.
			Choisir(cheptels, "22654321");
			Assert.Equal("MAJESTIC", Noms());
			Choisir(cheptels, "35123456");
			Assert.Equal("JOCKO,KIRCHNER,OSCAR", Noms());

			// Moins de trois caractères : pas de filtre ; le filtre se resserre puis s'élargit
			var recherche = Widget<EditText>(ecran, Resource.Id.ListeTaureaux_Recherche);
			// Two characters is below the three-character threshold, so all three names stay.
			recherche.Text = "29";
			Assert.Equal("JOCKO,KIRCHNER,OSCAR", Noms());
			// Narrowing to one match, then widening again with a shorter query, checks that the
			// filter runs on the full herd list each time.
			recherche.Text = "2997001";
			Assert.Equal("JOCKO", Noms());
			recherche.Text = "1497"; // un autre taureau, autant de résultats
			Assert.Equal("OSCAR", Noms());
			recherche.Text = "29970";
			Assert.Equal("JOCKO,KIRCHNER", Noms());
			// Cleared so the sort steps below see the whole herd.
			recherche.Text = "";

			// Tri par race, croissant puis décroissant
			var tri = Widget<Button>(ecran, Resource.Id.ListeTaureaux_Tri);
			tri.PerformClick();
			// Each click reverses the order and changes the icon text; the pair pins both after
			// the first and second click.
			Assert.Equal(("OSCAR,JOCKO,KIRCHNER", "{fa-sort-numeric-desc}"), (Noms(), tri.Text));
			tri.PerformClick();
			Assert.Equal(("JOCKO,KIRCHNER,OSCAR", "{fa-sort-numeric-asc}"), (Noms(), tri.Text));

			// Retirer un favori d'un appui : Non ne change rien, OK le retire, même après un filtre
			UserDialogs.Answers.Enqueue(false);
			liste.GetChildAt(0).PerformClick();
			// A refusal is checked at once, with no wait.
			Assert.Equal("JOCKO,KIRCHNER,OSCAR", Noms());
			UserDialogs.Answers.Enqueue(true);
			liste.GetChildAt(0).PerformClick();
			// Removal after OK refreshes asynchronously, so it is polled.
			await Attendre(() => Noms() == "KIRCHNER,OSCAR");
			// Typing and then clearing rebuilds the list through the filter; the removed bull must
			// not come back.
			recherche.Text = "KIRCH";
			recherche.Text = "";
			Assert.Equal("KIRCHNER,OSCAR", Noms());
			// The favourite link row is still found, with IsFavori false.
			Assert.False((await Service<ITaureauCheptelService>().GetTaureauxFav(Cheptel1)).Single(o => o.Taureau.Nom == "JOCKO").IsFavori);
		}

		[Fact]
		public async Task TousLesTaureauxParPagesRechercheAjoutFavoriEtTaureauLocal()
		{
			// One favourite per herd so each herd's external list can show a different marked
			// bull.
			await ConnecterAvecTaureaux((Jocko, Cheptel1), (Majestic, Cheptel2));
			// 1001 taureaux (deux pages) par l'import de la synchronisation
			var taureaux = Service<ITaureauService>();
			// Tops the store up to exactly 1001 bulls, whatever synchronisation brought: with 40
			// already present, Range yields 961 lines. Line i = 7 reads
			// …;T007;9900000007;0007;Fr;Fr;66;0. If more than 1001 exist, the count goes negative
			// and Range throws.
			await taureaux.ImportSqlCsv(string.Join(Environment.NewLine, Enumerable.Range(0, 1001 - await taureaux.CountTaureauxAsync())
				.Select(i => $"{Guid.NewGuid()};2024-01-01T00:00:00;T{i:000};99000{i:00000};{i:0000};{Fr};{Fr};66;0")), (a, b) => { });
			var favoris = await TestApp.OuvrirMenu<ListeTaureauxViewModel>(AppResources.Synchro_Taureaux);
			Choisir(Widget<MvxSpinner>(favoris, Resource.Id.ListeTaureaux_Cheptel), "35123456");
			// The add button on the favourites screen opens the external list for the herd chosen
			// above.
			Widget<Button>(favoris, Resource.Id.ListeTaureaux_AddButton).PerformClick();
			var ecran = TestApp.Ecran<ListeTaureauxExternesViewModel>();
			var liste = Widget<MvxRecyclerView>(ecran, Resource.Id.ListeTaureauxExternes_RecyclerView);
			View Ligne(string nom) => Lignes(liste).Single(o => o.FindViewById<TextView>(Resource.Id.ListeTaureauxExternesItem_Nom).Text == nom);
			bool Favori(string nom) => Ligne(nom).FindViewById<View>(Resource.Id.ListeTaureauxExternesItem_Favori).Visibility == ViewStates.Visible;

			var cheptels = Widget<MvxSpinner>(ecran, Resource.Id.ListeTaureauxExternes_Cheptel);
			Choisir(cheptels, "22654321");
			Assert.True(Favori("MAJESTIC") && !Favori("JOCKO"));
			Choisir(cheptels, "35123456");
			Assert.True(Favori("JOCKO") && !Favori("MAJESTIC"));
			var (precedente, page, suivante) = (Widget<Button>(ecran, Resource.Id.ListeTaureauxExternes_PagePrecedente),
				Widget<TextView>(ecran, Resource.Id.ListeTaureauxExternes_Page), Widget<Button>(ecran, Resource.Id.ListeTaureauxExternes_PageSuivante));
			// 1001 bulls give 1000 rows on page one and one on page two, with only Next enabled.
			Assert.Equal((1000, "1", false, true), (liste.ChildCount, page.Text, precedente.Enabled, suivante.Enabled));
			suivante.PerformClick();
			await Attendre(() => liste.ChildCount == 1);
			Assert.Equal(("2", true, false), (page.Text, precedente.Enabled, suivante.Enabled));
			precedente.PerformClick();
			await Attendre(() => liste.ChildCount == 1000);
			Assert.Equal("1", page.Text);
			suivante.PerformClick(); // un autre cheptel depuis la page 2 : sa première page
			await Attendre(() => liste.ChildCount == 1);
			// Changing herd must return to page one and disable Previous.
			Choisir(cheptels, "22654321");
			await Attendre(() => liste.ChildCount == 1000);
			Assert.Equal(("1", false, true), (page.Text, precedente.Enabled, suivante.Enabled));
			Choisir(cheptels, "35123456");
			Assert.True(Favori("JOCKO"));

			// Recherche, puis ajout aux favoris d'un appui : Non, OK, puis un taureau déjà favori ne demande rien
			var recherche = Widget<EditText>(ecran, Resource.Id.ListeTaureauxExternes_Recherche);
			// The query is cleared straight away; the 500 ms pause lets any delayed search run,
			// and the full page must remain.
			recherche.Text = "kirch";
			recherche.Text = ""; // effacée aussitôt : la liste entière reste
			await Task.Delay(500);
			Assert.Equal(1000, liste.ChildCount);
			// A lower-case query still finds the upper-case name.
			recherche.Text = "kirch";
			await Attendre(() => liste.ChildCount == 1);
			UserDialogs.Answers.Enqueue(false);
			Ligne("KIRCHNER").PerformClick();
			Assert.False(Favori("KIRCHNER"));
			UserDialogs.Answers.Enqueue(true);
			Ligne("KIRCHNER").PerformClick();
			await Attendre(() => Favori("KIRCHNER"));
			recherche.Text = "";
			await Attendre(() => liste.ChildCount == 1000);
			// Counts the dialogs shown so far; tapping a bull that is already a favourite must add
			// none.
			var questions = UserDialogs.Shown.Count;
			Ligne("KIRCHNER").PerformClick();
			Assert.Equal(questions, UserDialogs.Shown.Count);

			// Un taureau local, favori du cheptel
			Widget<Button>(ecran, Resource.Id.ListeTaureauxExternes_AddButton).PerformClick();
			var local = TestApp.Ecran<AnimalCreationViewModel>();
			var races = Widget<MvxSpinner>(local, Resource.Id.AnimalCreation_Race);
			// Races load asynchronously; more than one row means the spinner has been filled.
			await Attendre(() => races.ChildCount > 1);
			foreach (var (champ, texte) in new[] { (Resource.Id.AnimalCreation_NumeroAnimal, "3599000123"), (Resource.Id.AnimalCreation_NumeroTravail, "0123"), (Resource.Id.AnimalCreation_Nom, "VAILLANT") })
				Widget<EditText>(local, champ).Text = texte;
			// Race 66 is the same code the imported bulls use.
			Choisir(races, "66");
			Widget<View>(local, Resource.Id.AnimalCreation_Creer).PerformClick();
			// The creation screen closing shows the save has finished.
			await Attendre(() => !TestApp.Montres.Contains(nameof(AnimalCreationViewModel)));
			Instrumentation.PressBack(); // retour
			// The new local bull appears among the first herd's favourites, between the two older
			// ones in name order.
			await Attendre(() => Noms(Widget<MvxRecyclerView>(favoris, Resource.Id.ListeTaureaux_RecyclerView), Resource.Id.ListeTaureauxItem_Nom) == "JOCKO,KIRCHNER,VAILLANT");
		}

		[Fact]
		public async Task GalerieTrieeParVacheSelectionSupprimeeFiltreeEtPartage()
		{
			var (ecran, liste, dossier) = await OuvrirGalerie();
			// By default dates run newest first, with times descending inside each date; captions
			// carry the time and the cow number.
			Assert.Equal("# 03/03/2024|08:00:00 - 3512345003|# 02/03/2024|09:30:00 - 2265432101|09:00:00 - 3512345001|# 01/03/2024|12:00:00 - 2265432101|10:15:00 - 3512345001", Textes(liste));
			// Child 3 is the .mp4 entry, shown with a duration and a play icon instead of as a
			// photo.
			Assert.Equal("0:00 {md-play-circle-filled}", liste.GetChildAt(3).FindViewById<TextView>(Resource.Id.galleryItem_imageType).Text);
			Widget<CheckBox>(ecran, Resource.Id.Galerie_TriParAnimal).PerformClick();
			// Sorting by animal makes each cow number a header and lists its times in ascending
			// order.
			Assert.Equal("# 2265432101|09:30:00|12:00:00|# 3512345001|09:00:00|10:15:00|# 3512345003|08:00:00", Textes(liste));

			// Sélection multiple (appui long) des deux médias de 3512345001 ; Non, puis Oui les supprime
			var selection = Widget<View>(ecran, Resource.Id.Galerie_Selection);
			Assert.Equal(ViewStates.Gone, selection.Visibility);
			// The long click enters selection mode; the asserted count of 2 shows rows 4 and 5,
			// the two media of one cow, both end up selected.
			liste.GetChildAt(4).PerformLongClick();
			liste.GetChildAt(4).PerformClick();
			liste.GetChildAt(5).PerformClick();
			Assert.Equal("{md-check-circle}", liste.GetChildAt(5).FindViewById<TextView>(Resource.Id.galleryItem_Checkbox).Text);
			Assert.Equal((ViewStates.Visible, "2"), (selection.Visibility, Widget<TextView>(ecran, Resource.Id.Galerie_NbSelection).Text));
			var supprimer = Widget<Button>(ecran, Resource.Id.Galerie_Supprimer);
			UserDialogs.Answers.Enqueue(false);
			supprimer.PerformClick();
			// Eight children are three headers plus the five media, so the refusal deleted
			// nothing.
			Assert.Equal(8, liste.ChildCount);
			UserDialogs.Answers.Enqueue(true);
			supprimer.PerformClick();
			await Attendre(() => Textes(liste) == "# 2265432101|09:30:00|12:00:00|# 3512345003|08:00:00");
			// Deletion removes the file but keeps the media row, marked with 'S'.
			Assert.False(File.Exists(Path.Combine(dossier, "20240301101500_3512345001.png")));
			Assert.Equal('S', (await Service<IMediaService>().GetByFileNameAsync("20240301101500_3512345001.png")).Suppression);

			// Une vache choisie dans la sélection (recherche seule) filtre la galerie
			Widget<Button>(ecran, Resource.Id.Galerie_Animal).PerformClick();
			var choix = TestApp.Ecran<AnimalSelectionViewModel>();
			// The animal screen opened from the gallery is a search-only selection.
			Assert.True(choix.SearchOnly);
			Choisir(Widget<MvxSpinner>(choix, Resource.Id.AnimalSelection_Cheptel), "22654321");
			Lignes(Widget<MvxRecyclerView>(choix, Resource.Id.AnimalSelection_Liste)).Single(o => o.FindViewById<TextView>(Resource.Id.AnimalSelectionItem_Nom).Text == "ROSETTE").PerformClick();
			await Attendre(() => Textes(liste) == "# 2265432101|09:30:00|12:00:00");
			// The filter label shows the chosen cow's number.
			Assert.Equal("2265432101", Widget<TextView>(ecran, Resource.Id.Galerie_Filtre).Text);

			// Partage d'un fichier, par le FileProvider de l'application
			var chemin = ecran.Medias[2].FullPath;
			// Sharing runs on the main thread through the current activity.
			Instrumentation.RunOnMainThread(() => ((BaseMvxActivity)Instrumentation.Current).EnvoyerFichier(chemin));
			var partage = Instrumentation.StartedIntents.Last();
			// The shared file is a copy under files/partage, named like the original.
			var copie = Path.Combine(TestApp.Dossier, "files", "partage", Path.GetFileName(chemin));
			Assert.Equal((Intent.ActionSend, "*/*"), (partage.Action, partage.Type));
			// The stream URI is the file provider's root followed by the absolute path of the
			// copy.
			Assert.Equal("content://com.telradex.app.fileprovider/root" + copie, partage.GetParcelableExtra(Intent.ExtraStream).ToString());
			Assert.True(File.Exists(copie));
		}

		[Fact]
		public async Task UnePhotoVueCommenteeEtSupprimeeHorsDeLaGalerie()
		{
			var (galerie, liste, dossier) = await OuvrirGalerie();
			// Child 1 is the first media under the newest date header.
			liste.GetChildAt(1).PerformClick();
			var ecran = TestApp.Ecran<GalerieMediaViewModel>();
			// The media loads after the screen opens, so it is polled.
			await Attendre(() => ecran.Media != null);
			var chemin = Path.Combine(dossier, "20240303080000_3512345003.png");
			Assert.Equal(chemin, ecran.MediaPath);
			Assert.NotNull(Widget<ImageView>(ecran, Resource.Id.GalerieMedia_Image).Drawable);
			// For a photo the video view stays hidden.
			Assert.Equal(ViewStates.Gone, Widget<View>(ecran, Resource.Id.GalerieMedia_Video).Visibility);

			// Commentaire : Annuler ne change rien, puis le texte saisi est montré et gardé pour la synchronisation
			var commenter = Widget<Button>(ecran, Resource.Id.GalerieMedia_Commenter);
			var note = Widget<TextView>(ecran, Resource.Id.GalerieMedia_Note);
			// This first click runs with nothing queued; the second finds the comment text
			// waiting.
			commenter.PerformClick();
			UserDialogs.Answers.Enqueue("Gestation 35 jours");
			commenter.PerformClick();
			await Attendre(() => note.Text == "Gestation 35 jours");
			var enBase = await Service<IMediaService>().GetByFileNameAsync("20240303080000_3512345003.png");
			Assert.Equal(("Gestation 35 jours", (char?)null, false), (enBase.Note, enBase.Suppression, enBase.Envoye)); // jamais envoyé : reste à envoyer

			// Suppression : Non la garde, Oui efface le fichier, marque le média et revient à la galerie, qui ne le montre plus
			var supprimer = Widget<Button>(ecran, Resource.Id.GalerieMedia_Supprimer);
			UserDialogs.Answers.Enqueue(false);
			supprimer.PerformClick();
			Assert.True(File.Exists(chemin));
			UserDialogs.Answers.Enqueue(true);
			supprimer.PerformClick();
			// Deleting closes the media screen; the gallery reloads without the photo, leaving two
			// date groups.
			await Attendre(() => Textes(liste) == "# 02/03/2024|09:30:00 - 2265432101|09:00:00 - 3512345001|# 01/03/2024|12:00:00 - 2265432101|10:15:00 - 3512345001");
			// The gallery's view model is current again in the presenter.
			Assert.Equal(galerie, MvxAndroidViewPresenter.Current);
			Assert.False(File.Exists(chemin));
			Assert.Equal('S', (await Service<IMediaService>().GetByFileNameAsync("20240303080000_3512345003.png")).Suppression);
			// UserDialogs.Shown also records toasts, prefixed "[toast] ".
			Assert.Contains("[toast] " + AppResources.MediaSupprime, UserDialogs.Shown);
		}
	}
}
