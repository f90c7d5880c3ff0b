/*
 * Drives the cow selection, cow and bull creation, history, insemination list and insemination
 * entry screens through their Android views after login, as a user would. Test data goes in
 * through the app's own services resolved from the IoC container: Ias stores inseminations with
 * the bull JOCKO, and Taureaux runs the bull, favourite and race synchronisation. Dialog answers
 * are queued on UserDialogs.Answers before the touch that opens the dialog. Shown alerts and
 * toasts are read back from UserDialogs.Shown with an [alert] or [toast] prefix. Attendre and
 * Listees poll because lists reload asynchronously after a change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using MvvmCross;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using TelraDex.Core.Services;
using TelraDex.Core.Services.Synchronisation;
using TelraDex.Core.ViewModels;
using TelraDex.Droid;
using TelraDex.Dto;
using static TelraDex.Resources.AppResources;
using TelraDex.Service.Cheptel;
using TelraDex.Service.IA;
using TelraDex.Service.Media;
using TelraDex.Service.RefErreurNotif;
using Xamarin.Essentials;
using Xunit;

namespace TelraDex.Tests
{
	/// <summary>Vaches, création, historique, liste et saisie des IA, pilotés comme l'utilisateur après le lanceur.</summary>
	public class ScreenTests
	{
		/// <summary>
		/// Resolves a registered service from the IoC container.
		/// </summary>
		private static T S<T>() where T : class => Mvx.IoCProvider.Resolve<T>();

		// Connecté en version complète, sans vache choisie : la sélection des vaches montrée, le cheptel 35123456 choisi sur l'écran.
		private static async Task<AnimalSelectionViewModel> Cheptel()
		{
			await TestApp.Connecter();
			var selection = TestApp.Ecran<AnimalSelectionViewModel>();
			// Index 0 is the first herd in the spinner, 35123456, as the first test checks.
			Widget<MvxSpinner>(selection, Resource.Id.AnimalSelection_Cheptel).SetSelection(0);
			return selection;
		}

		private static Task<ListeIAViewModel> ListeIA() => TestApp.OuvrirMenu<ListeIAViewModel>(ListeIA_Titre);

		private static T Widget<T>(IMvxViewModel ecran, int id) where T : View => TestApp.Vue(ecran).FindViewById<T>(id);

		private static void Cliquer(IMvxViewModel ecran, int id) => Widget<View>(ecran, id).PerformClick();

		/// <summary>
		/// Children in display order; the helpers and tests pick rows by this index.
		/// </summary>
		private static List<View> Lignes(ViewGroup liste) => Enumerable.Range(0, liste.ChildCount).Select(liste.GetChildAt).ToList();

		// Le texte d'un champ de chaque ligne d'une liste (la ligne elle-même sans modèle de ligne).
		private static string Textes(ViewGroup liste, int id = 0) => string.Join(" ", Lignes(liste).Select(o => (id == 0 ? (TextView)o : o.FindViewById<TextView>(id)).Text));

		private static MvxRecyclerView ListeVaches(AnimalSelectionViewModel ecran) => Widget<MvxRecyclerView>(ecran, Resource.Id.AnimalSelection_Liste);

		private static string Noms(AnimalSelectionViewModel ecran) => Textes(ListeVaches(ecran), Resource.Id.AnimalSelectionItem_Nom);

		// Touche une vache de la liste ; réponses à la feuille d'actions puis à la confirmation.
		private static void Toucher(AnimalSelectionViewModel ecran, string nom, params object[] reponses)
		{
			// Answers are queued in order: the first goes to the action sheet, the second to the
			// confirmation that follows it.
			foreach (var reponse in reponses) UserDialogs.Answers.Enqueue(reponse);
			Lignes(ListeVaches(ecran)).Single(o => o.FindViewById<TextView>(Resource.Id.AnimalSelectionItem_Nom).Text == nom).PerformClick();
		}

		// Choisit la ligne d'une liste déroulante par son texte.
		private static void Choisir(MvxSpinner liste, Func<string, bool> texte) => liste.SetSelection(Lignes(liste).FindIndex(o => texte(((TextView)o).Text)));

		// Remplit les premiers champs du formulaire de création (numéro, numéro de travail, nom) et touche le bouton.
		private static void Creer(AnimalCreationViewModel ecran, params string[] champs)
		{
			// Fields are filled in this order. Passing fewer values leaves the later fields as
			// they were, so Creer(vache, "3512345001", "5009") keeps the name typed before.
			var ids = new[] { Resource.Id.AnimalCreation_NumeroAnimal, Resource.Id.AnimalCreation_NumeroTravail, Resource.Id.AnimalCreation_Nom };
			for (var i = 0; i < champs.Length; i++) Widget<EditText>(ecran, ids[i]).Text = champs[i];
			Cliquer(ecran, Resource.Id.AnimalCreation_Creer);
		}

		// Ouvre la recherche du taureau et tape ce texte : les taureaux proposés.
		private static ListView Proposes(SaisieIAViewModel ecran, string texte)
		{
			Cliquer(ecran, Resource.Id.SaisieIA_TaureauRecherche);
			var saisie = Widget<MvxAppCompatAutoCompleteTextView>(ecran, Resource.Id.SaisieIA_TaureauSaisie);
			saisie.Text = texte;
			// DropDown is the list of bulls suggested for the typed text.
			return saisie.DropDown;
		}

		// Répond au calendrier ouvert par la date de l'IA.
		private static void Dater(SaisieIAViewModel ecran, DateTime date)
		{
			// Queued before the click so the calendar opened by it receives the date.
			UserDialogs.Answers.Enqueue(date);
			Cliquer(ecran, Resource.Id.SaisieIA_Date);
		}

		/// <summary>
		/// Cow names mapped to official numbers; the first two digits also pick the herd in Ias.
		/// </summary>
		private static readonly Dictionary<string, string> Vaches = new Dictionary<string, string> { ["MARGUERITE"] = "3512345001", ["NOISETTE"] = "3512345002", ["PERLE"] = "3512345003", ["ROSETTE"] = "2265432101" };

		// Des IA déjà enregistrées par l'IAService (taureau JOCKO) : (vache, date, état).
		private static async Task Ias(params (string nom, DateTime date, string etat)[] ias)
		{
			var cheptels = await S<ICheptelService>().GetAllAsync();
			// The herd is the one whose number starts with the cow number's first two digits:
			// ROSETTE 2265432101 goes to 22654321, the others to 35123456. Single fails if none or
			// several match.
			foreach (var (nom, date, etat) in ias)
				await S<IIAService>().SaveAsync(new IADto { CheptelId = cheptels.Single(o => Vaches[nom].StartsWith(o.Numero[..2])).Id, CodePaysAnimal = "FR", NumeroOfficielAnimal = Vaches[nom], NomAnimal = nom,
					CodePaysTaureau = "FR", NumeroOfficielTaureau = "2997001234", NomTaureau = "JOCKO", CodeEtat = etat, CodeSexage = "NonSexe", DateIA = date, DateMaj = DateTime.Now });
		}

		// Taureaux, favoris et races du serveur, importés comme la synchronisation le fait.
		private static async Task Taureaux()
		{
			var synchro = S<SynchronisationService>();
			// Both callbacks do nothing; bulls are synchronised before favourites and races.
			await synchro.SynchroniseTaureauxAsync(null, (t, n, p) => { }, (i, n) => { });
			await synchro.SynchroniseTaureauxFavorisAsync(null, (t, n, p) => { }, (i, n) => { });
			await synchro.SynchroniseRacesAsync(null, (t, n, p) => { }, (i, n) => { });
		}

		private static void Attendre(Func<bool> condition)
		{
			// Polls every 20 ms for up to 5 s, then asserts once more, so a timeout fails the
			// test.
			for (var fin = DateTime.Now.AddSeconds(5); !condition() && DateTime.Now < fin;) Thread.Sleep(20);
			Assert.True(condition());
		}

		private static void Vu(string ligne) => Assert.Contains(ligne, UserDialogs.Shown);

		private static void Alerte(string texte) => Vu($"[alert] {texte}");

		/// <summary>
		/// n days before today, at midnight.
		/// </summary>
		private static DateTime Jours(int n) => DateTime.Today.AddDays(-n);

		private static DateTime D(int annee, int mois, int jour) => new DateTime(annee, mois, jour);

		/// <summary>
		/// The state codes in list order, space-separated, in the form Listees compares.
		/// </summary>
		private static string Etats(IEnumerable<IADto> ias) => string.Join(" ", ias.Select(o => o.CodeEtat));

		private static SaisieIAViewModel Saisie => TestApp.Ecran<SaisieIAViewModel>();

		// La ligne de la liste des IA qui montre cette IA.
		private static View Ligne(ListeIAViewModel ecran, IADto ia) => Widget<MvxRecyclerView>(ecran, Resource.Id.ListeIA_RecyclerView).GetChildAt(ecran.IAs.IndexOf(ia));

		// Les IA de l'écran ont ces états, et ses lignes les montrent.
		private static void Listees(ListeIAViewModel ecran, string etats)
		{
			var liste = Widget<MvxRecyclerView>(ecran, Resource.Id.ListeIA_RecyclerView);
			IEnumerable<string> Lignes() => Enumerable.Range(0, liste.ChildCount).Select(i => liste.GetChildAt(i).FindViewById<TextView>(Resource.Id.ListeIAItem_Etat).Text);
			// Waits until IAs is loaded with these codes and each row's state text equals the
			// matching Etat.Caption, so the view has caught up with the model.
			Attendre(() => ecran.IAs != null && Etats(ecran.IAs) == etats && Lignes().SequenceEqual(ecran.IAs.Select(o => o.Etat.Caption)));
		}

		[Fact]
		public async Task VacheChoisieDansSonCheptelFiltreeTrieeSupprimee()
		{
			var ecran = await Cheptel();
			// Both herds are offered: 35123456 first, then 22654321.
			Assert.Equal("35123456 22654321", Textes(Widget<MvxSpinner>(ecran, Resource.Id.AnimalSelection_Cheptel)));
			Assert.Equal("MARGUERITE NOISETTE PERLE", Noms(ecran));
			Assert.Equal(ViewStates.Visible, Widget<View>(ecran, Resource.Id.AnimalSelection_AucunAnimal).Visibility);
			var recherche = Widget<EditText>(ecran, Resource.Id.AnimalSelection_Recherche);
			recherche.Text = "N"; // un seul caractère : ignoré
			Assert.Equal("MARGUERITE NOISETTE PERLE", Noms(ecran));
			// Case does not matter: lower-case noi finds NOISETTE.
			recherche.Text = "noi";
			Assert.Equal("NOISETTE", Noms(ecran));
			recherche.Text = "per"; // une autre vache, autant de résultats
			Assert.Equal("PERLE", Noms(ecran));
			recherche.Text = "";
			// The first touch sorts by work number ascending, the second reverses it.
			foreach (var attendu in new[] { "5001 5002 5003", "5003 5002 5001" })
			{
				Cliquer(ecran, Resource.Id.AnimalSelection_TriNumero);
				Assert.Equal(attendu, Textes(ListeVaches(ecran), Resource.Id.AnimalSelectionItem_NumeroTravail));
			}

			// Delete, then No at the confirmation: all three cows stay.
			Toucher(ecran, "PERLE", Supprimer, false);
			Assert.Equal(3, ListeVaches(ecran).ChildCount);
			Toucher(ecran, "PERLE", Supprimer, true);
			Assert.Equal("NOISETTE MARGUERITE", Noms(ecran)); // le tri choisi est gardé
			Vu($"[toast] {Animal_SuppressionOK}");

			// Selecting a cow sets it in ContextService and closes the selection screen.
			Toucher(ecran, "NOISETTE", Selectionner);
			Assert.Equal("NOISETTE", S<ContextService>().AnimalSelected.Nom);
			Assert.DoesNotContain(ecran, MvxAndroidViewPresenter.Shown);
			// La liste rouverte : la vache choisie (seule) cochée
			var liste = ListeVaches(await TestApp.OuvrirMenu<AnimalSelectionViewModel>(Selvache_Titre));
			Assert.Equal(new[] { "NOISETTE" }, Lignes(liste).Where(o => o.FindViewById(Resource.Id.AnimalSelectionItem_Choisie).Visibility == ViewStates.Visible)
				.Select(o => o.FindViewById<TextView>(Resource.Id.AnimalSelectionItem_Nom).Text));
		}

		[Fact]
		public async Task VacheEtTaureauCreesSelonLePaysNumeroDejaPrisRefuse()
		{
			var selection = await Cheptel();
			await Taureaux();
			Cliquer(selection, Resource.Id.AnimalSelection_AddButton);
			var vache = TestApp.Ecran<AnimalCreationViewModel>();
			var pays = Widget<MvxSpinner>(vache, Resource.Id.AnimalCreation_Pays);
			// A new cow defaults to FR, and no race field is shown for a cow.
			Assert.Equal("FR", pays.SelectedItem.ToString());
			Assert.Equal(ViewStates.Gone, Widget<View>(vache, Resource.Id.AnimalCreation_Race).Visibility);
			// Under FR, a 2-digit work number gets the length error formatted with 4 and 4, and
			// the whole form raises the correct-errors alert.
			Creer(vache, "351234", "50", "VIOLETTE");
			Alerte(AnimalCreation_CorrigerErreurs);
			var travail = Widget<EditText>(vache, Resource.Id.AnimalCreation_NumeroTravail);
			Assert.Equal(string.Format(AnimalCreation_MessageLongueur, 4, 4), travail.Error);
			// The work number now has 4 digits, so its error clears; the official number belongs
			// to an existing cow and is refused.
			Creer(vache, "3512345001", "5009"); // le numéro de MARGUERITE
			Assert.Null(travail.Error);
			Alerte(NumeroAnimalDejaAttribue);
			Choisir(pays, o => o == "BE"); // ailleurs : 1 à 15 et 1 à 5 chiffres
			// Under BE the same short numbers pass; the cow is created, listed and selected,
			// keeping the name VIOLETTE typed earlier.
			Creer(vache, "351234", "50");
			Assert.Equal("MARGUERITE NOISETTE PERLE VIOLETTE", Noms(selection));
			Assert.Equal("VIOLETTE", S<ContextService>().AnimalSelected.Nom);

			// A new insemination is started from the list, and a bull is created from its entry
			// screen.
			Cliquer(await ListeIA(), Resource.Id.ListeIA_AddButton);
			var saisie = Saisie;
			Cliquer(saisie, Resource.Id.SaisieIA_CreerTaureau);
			var taureau = TestApp.Ecran<AnimalCreationViewModel>();
			Instrumentation.MoveToBackground(); // l'application quittée un instant pendant la création
			Instrumentation.MoveToForeground();
			// JOCKO's number is in the synchronised catalogue, so this brings the second
			// already-used alert of the test.
			Creer(taureau, "2997001234", "1234", "JOCKO"); // déjà au catalogue
			Assert.Equal(2, UserDialogs.Shown.Count(o => o == $"[alert] {NumeroAnimalDejaAttribue}"));
			Choisir(Widget<MvxSpinner>(taureau, Resource.Id.AnimalCreation_Race), o => o.StartsWith("56 "));
			Creer(taureau, "2997009999", "9999", "TONNERRE");
			// The new bull is shown as race - name / number and set on the entry, marked local.
			Assert.Equal("56 - TONNERRE / 2997009999", Widget<TextView>(saisie, Resource.Id.SaisieIA_Taureau).Text);
			Assert.True(Assert.IsType<TaureauDto>(saisie.TaureauSelected).Local);
			// Searching tonn gives one suggestion, the new bull.
			var favori = Assert.Single(Lignes(Proposes(saisie, "tonn"))).FindViewById<View>(Resource.Id.SaisieIATaureau_Favori);
			Assert.Equal(ViewStates.Visible, favori.Visibility); // favori du cheptel
		}

		[Fact]
		public async Task HistoriqueIAsDepuisLeDernierVelageEtMedias()
		{
			var ecran = await Cheptel();
			// Of MARGUERITE's three inseminations, two fall after the calving noted below and one
			// before it. PERLE has no calving, so both of hers count as since calving.
			await Ias(("MARGUERITE", D(2021, 5, 3), "EN_Valide"), ("MARGUERITE", D(2021, 12, 1), "EN_Valide"), ("MARGUERITE", D(2022, 2, 10), "EN_Envoye"),
				("PERLE", D(2022, 3, 1), "EN_Valide"), ("PERLE", D(2022, 4, 2), "EN_Envoye"));
			// Two media files, a picture and a video, for MARGUERITE alone.
			foreach (var nom in new[] { "20220210101010_3512345001.png", "20220210101011_3512345001.mp4" })
				await S<IMediaService>().AddAsync(new MediaDto(nom, ecran.Cheptels[0].Id, "FR", "3512345001"));
			Toucher(ecran, "PERLE", Historique); // jamais vêlé
			var historique = TestApp.Ecran<AnimalHistoriqueViewModel>();
			Assert.Equal(2, Widget<ListView>(historique, Resource.Id.AnimalHistorique_DepuisVelage).ChildCount);
			// With no calving, the last-insemination line is hidden; PERLE has no media.
			Assert.Equal(ViewStates.Gone, Widget<View>(historique, Resource.Id.AnimalHistorique_DerniereIA).Visibility);
			Assert.StartsWith(string.Format(FicVache_Media, 0), Widget<TextView>(historique, Resource.Id.AnimalHistorique_Medias).Text);
			Instrumentation.PressBack();

			Toucher(ecran, "MARGUERITE", Historique);
			historique = TestApp.Ecran<AnimalHistoriqueViewModel>();
			// The full history lists all three, newest first.
			Assert.Equal($"{EtatNotif_Envoye} {EtatNotif_Valide} {EtatNotif_Valide}", Textes(Widget<MvxRecyclerView>(historique, Resource.Id.AnimalHistorique_IAs), Resource.Id.ListeIAItem_Etat));
			Assert.Equal($"{EtatNotif_Valide} {EtatNotif_Envoye}", Textes(Widget<ListView>(historique, Resource.Id.AnimalHistorique_DepuisVelage), Resource.Id.ListeIAItem_Etat)); // vêlage du 02/10/2021
			// The last insemination is the second since calving, 131 days after it: 29 days to the
			// end of October, then 30, 31 and 31, plus 10 into February.
			Assert.Equal($"{D(2022, 2, 10).ToShortDateString()}  IA 2  131{Nb_jours_abrev}  JOCKO", Widget<TextView>(historique, Resource.Id.AnimalHistorique_DerniereIA).Text);
			var medias = Widget<TextView>(historique, Resource.Id.AnimalHistorique_Medias);
			Assert.StartsWith(string.Format(FicVache_Media, 2), medias.Text);
			medias.PerformClick();
			// Touching the media count opens the gallery filtered on the cow's official number.
			Assert.Equal("3512345001", Assert.IsType<GalerieViewModel>(MvxAndroidViewPresenter.Current).FiltreNumeroOfficiel);
		}

		[Fact]
		public async Task IADUneVacheSupprimeeModifiee()
		{
			var selection = await Cheptel();
			await Taureaux();
			await Ias(("PERLE", D(2022, 2, 10), "EN_Envoye"));
			// PERLE is deleted after her insemination was stored; the insemination stays listed
			// under her name.
			Toucher(selection, "PERLE", Supprimer, true);
			// MARGUERITE is selected, yet the list opened next still shows PERLE's insemination.
			Toucher(selection, "MARGUERITE", Selectionner);
			var liste = await ListeIA();
			Listees(liste, "EN_Envoye");
			Ligne(liste, liste.IAs.Single()).PerformClick();
			Assert.Equal("PERLE / 3512345003", Widget<TextView>(Saisie, Resource.Id.SaisieIA_Vache).Text);
			// Changing only the rating of a sent insemination is expected to set it to
			// EN_Renvoyer, keeping the note and the cow's name.
			Widget<RatingBar>(Saisie, Resource.Id.SaisieIA_Note).Rating = 4;
			Cliquer(Saisie, Resource.Id.SaisieIA_Enregistrer);
			var ia = (await S<IIAService>().GetIAsVacheAsync("FR", Vaches["PERLE"])).Single();
			Assert.Equal(("EN_Renvoyer", 4, "PERLE"), (ia.CodeEtat, ia.Note, ia.NomAnimal));
		}

		[Fact]
		public async Task IASansVacheChoisieRefusee()
		{
			await TestApp.Connecter();
			await Taureaux();
			Cliquer(await ListeIA(), Resource.Id.ListeIA_AddButton);
			var saisie = Saisie;
			// A bull is picked, but no cow was ever chosen.
			Lignes(Proposes(saisie, "LINDO"))[0].PerformClick();
			Cliquer(saisie, Resource.Id.SaisieIA_Enregistrer);
			Alerte(AnimalCreation_CorrigerErreurs);
			// The entry screen stays open after the refusal.
			Assert.Contains(saisie, MvxAndroidViewPresenter.Shown);
		}

		[Fact]
		public async Task HistoriqueEnAllemandDepuisLeDernierVelage()
		{
			// A fresh device set to German with the legal notice already accepted, then launched
			// and logged in by hand.
			TestApp.NouvelAppareil(("langue", "de"), ("infoslegales", true));
			TestApp.Lancer();
			var ecran = (AnimalSelectionViewModel)await TestApp.Identifier("eleveur@telradex.test", "vache2024");
			Widget<MvxSpinner>(ecran, Resource.Id.AnimalSelection_Cheptel).SetSelection(0);
			await Ias(("MARGUERITE", D(2021, 5, 3), "EN_Valide"), ("MARGUERITE", D(2022, 2, 10), "EN_Envoye"));
			Toucher(ecran, "MARGUERITE", Historique); // vêlage du 02.10.2021, écrit à l'allemande
			var historique = TestApp.Ecran<AnimalHistoriqueViewModel>();
			// Only the 2022 insemination follows the calving, whose date has to be read in German
			// form.
			Assert.Equal(1, Widget<ListView>(historique, Resource.Id.AnimalHistorique_DepuisVelage).ChildCount);
			Assert.Equal(ViewStates.Visible, Widget<View>(historique, Resource.Id.AnimalHistorique_DerniereIA).Visibility);
		}

		[Fact]
		public async Task IAsParCheptelFiltreesRechercheesTriees()
		{
			await TestApp.Connecter();
			// Days are counted back from today so the last-month filter is stable: 3 and 10 days
			// fall within a month, while 40 days and the 2021 date do not. ROSETTE belongs to the
			// other herd.
			await Ias(("MARGUERITE", Jours(3), "EN_EnAttente"), ("NOISETTE", Jours(10), "EN_Envoye"), ("MARGUERITE", Jours(40), "EN_Valide"),
				("MARGUERITE", D(2021, 12, 1), "EN_Erreur"), ("ROSETTE", Jours(5), "EN_EnAttente"));
			var sansNom = (await S<IIAService>().GetIAsVacheAsync("FR", Vaches["MARGUERITE"])).Single(o => o.CodeEtat == "EN_EnAttente");
			sansNom.NomAnimal = null; // enregistrée avant que les IA gardent le nom de la vache
			// Saved without its name, this insemination can only be found by the cow's official
			// number.
			await S<IIAService>().SaveAsync(sansNom);
			var ecran = await ListeIA(); // cheptel choisi ensuite sur l'écran
			Assert.Contains(UserDialogs.Shown, o => o.Contains(SaisieIA_SynchroQuestion)); // pas de taureau : Non
			var cheptel = Widget<MvxSpinner>(ecran, Resource.Id.ListeIA_Cheptel);
			cheptel.SetSelection(0);
			// Herd 35123456 holds four inseminations, listed newest first.
			Listees(ecran, "EN_EnAttente EN_Envoye EN_Valide EN_Erreur");
			// Each filter is checked, its result compared, then unchecked before the next, so the
			// filters never combine here.
			foreach (var (filtre, attendu) in new[] { (Resource.Id.ListeIA_DernierMois, "EN_EnAttente EN_Envoye"), (Resource.Id.ListeIA_EnErreur, "EN_Erreur"), (Resource.Id.ListeIA_NonTransmise, "EN_EnAttente EN_Erreur") })
			{
				var coche = Widget<CheckBox>(ecran, filtre);
				coche.PerformClick();
				Listees(ecran, attendu);
				coche.PerformClick();
			}
			Listees(ecran, "EN_EnAttente EN_Envoye EN_Valide EN_Erreur");
			Widget<View>(ecran, Resource.Id.ListeIA_Tri).PerformClick();
			// The sort button reverses the order to oldest first.
			Listees(ecran, "EN_Erreur EN_Valide EN_Envoye EN_EnAttente");

			// The search box is the action view of an item in the activity's options menu.
			var recherche = (SearchView)Instrumentation.Current.OptionsMenu.FindItem(Resource.Id.actionsMenu_SearchField).ActionView;
			recherche.SetQuery("noi", false);
			Listees(ecran, "EN_Envoye");
			Assert.Equal("NOISETTE", Assert.Single(ecran.IAs).NomAnimal);
			recherche.SetQuery(Vaches["MARGUERITE"], false); // une autre vache : ses trois IA, dont celle sans nom
			Attendre(() => ecran.IAs.Count == 3 && ecran.IAs.All(o => o.NumeroOfficielAnimal == Vaches["MARGUERITE"]));
			recherche.SetQuery("n", false); // un seul caractère : tout revient
			Assert.Equal(4, ecran.IAs.Count);

			cheptel.SetSelection(1);
			// The second herd holds only ROSETTE's insemination.
			Listees(ecran, "EN_EnAttente");
			Assert.Equal("ROSETTE", Assert.Single(ecran.IAs).NomAnimal);
		}

		[Fact]
		public async Task IAEnregistreeErreurIgnoreeSupprimeeSansTaureauRefusee()
		{
			var selection = await Cheptel();
			await Taureaux();
			await Ias(("MARGUERITE", D(2021, 12, 1), "EN_Erreur"));
			// An error for the herd's country is added, then attached to MARGUERITE's stored
			// insemination through its code and country.
			var erreur = await S<IRefErreurNotifService>().AddAsync(selection.Cheptels[0].PaysId, "VACHE_HORS_CHEPTEL", "Vache absente de ce cheptel", "fr");
			var enErreur = (await S<IIAService>().GetIAsVacheAsync("FR", Vaches["MARGUERITE"])).Single();
			(enErreur.CodeErreur, enErreur.PaysErreurId) = (erreur.Code, erreur.PaysId);
			await S<IIAService>().SaveAsync(enErreur);
			Toucher(selection, "MARGUERITE", Selectionner);
			var liste = await ListeIA();
			Cliquer(liste, Resource.Id.ListeIA_AddButton);
			var saisie = Saisie;
			// The selected cow is filled in on a new entry.
			Assert.Contains("MARGUERITE", Widget<TextView>(saisie, Resource.Id.SaisieIA_Vache).Text);
			Cliquer(saisie, Resource.Id.SaisieIA_Enregistrer);
			Alerte(AnimalCreation_CorrigerErreurs);
			// Without a bull, the bull field carries the required error.
			Assert.Equal(Validator_Required, Widget<TextView>(saisie, Resource.Id.SaisieIA_Taureau).Error);

			Cliquer(saisie, Resource.Id.SaisieIA_VacheRecherche);
			var choix = TestApp.Ecran<AnimalSelectionViewModel>();
			Widget<MvxSpinner>(choix, Resource.Id.AnimalSelection_Cheptel).SetSelection(0);
			Instrumentation.MoveToBackground(); // l'application quittée un instant pendant le choix
			Instrumentation.MoveToForeground();
			Toucher(choix, "NOISETTE"); // recherche seule : choisie sans feuille d'actions
			// The chosen cow replaces MARGUERITE on the entry.
			Assert.Contains("NOISETTE", Widget<TextView>(saisie, Resource.Id.SaisieIA_Vache).Text);
			// Two digits bring no suggestion; four digits bring the three bulls.
			Assert.Equal(0, Proposes(saisie, "29").ChildCount);
			var proposes = Proposes(saisie, "2997");
			Assert.Equal("JOCKO KIRCHNER LINDO", Textes(proposes, Resource.Id.SaisieIATaureau_Nom)); // le favori d'abord
			// Index 1 is KIRCHNER; once a bull is picked, the search field is hidden.
			proposes.GetChildAt(1).PerformClick();
			Assert.Contains("KIRCHNER", Widget<TextView>(saisie, Resource.Id.SaisieIA_Taureau).Text);
			Assert.Equal(ViewStates.Gone, Widget<View>(saisie, Resource.Id.SaisieIA_TaureauSaisie).Visibility);
			Dater(saisie, Jours(1));
			Widget<RatingBar>(saisie, Resource.Id.SaisieIA_Note).Rating = 3;
			Cliquer(saisie, Resource.Id.SaisieIA_Enregistrer);
			var ia = liste.IAs.Single(o => o.NomAnimal == "NOISETTE");
			// The new insemination is saved as EN_EnAttente with the chosen bull, date and rating.
			Assert.Equal(("EN_EnAttente", "KIRCHNER", Jours(1), 3), (ia.CodeEtat, ia.NomTaureau, ia.DateIA, ia.Note));
			var principal = TestApp.Ecran<MainViewModel>();
			// Two to send: the new EN_EnAttente one and MARGUERITE's EN_Erreur one.
			Assert.Equal(2, await principal.getNombreIaToSend());

			Ligne(liste, liste.IAs.Single(o => o.CodeEtat == "EN_Erreur")).PerformClick(); // touchée pour la modifier
			saisie = Saisie;
			// Opening the insemination in error shows the label stored with its error code.
			Assert.Equal("Vache absente de ce cheptel", Widget<TextView>(saisie, Resource.Id.SaisieIA_Erreur).Text);
			Cliquer(saisie, Resource.Id.SaisieIA_IgnorerErreur);
			// Ignoring the error changes the shown state before anything is saved.
			Assert.Equal(EtatNotif_Ignore, Widget<TextView>(saisie, Resource.Id.SaisieIA_Etat).Text);
			Cliquer(saisie, Resource.Id.SaisieIA_Enregistrer);
			Assert.Equal("EN_Ignore", liste.IAs.Single(o => o.NomAnimal == "MARGUERITE").CodeEtat);
			// Once ignored, MARGUERITE's insemination no longer counts as one to send.
			Assert.Equal(1, await principal.getNombreIaToSend());

			Ligne(liste, liste.IAs.Single(o => o.NomAnimal == "NOISETTE")).PerformClick();
			saisie = Saisie;
			Assert.Equal(ViewStates.Gone, Widget<View>(saisie, Resource.Id.SaisieIA_Erreur).Visibility);
			Cliquer(saisie, Resource.Id.SaisieIA_Supprimer); // Non
			// With no answer queued, the deletion is not confirmed, so both inseminations stay.
			Assert.Equal(2, liste.IAs.Count);
			UserDialogs.Answers.Enqueue(true);
			Cliquer(saisie, Resource.Id.SaisieIA_Supprimer);
			// The deletion reloads the list asynchronously, hence the wait.
			Attendre(() => liste.IAs.Count == 1);
			Vu($"[toast] {SaisieIA_Supprime}");
		}

		// Les règles de la saisie d'IA
		[Fact]
		public async Task IAModifieeRenvoyeeSaufValideeOuInchangeeDoublonRefuseSansBloquer()
		{
			var selection = await Cheptel();
			await Taureaux();
			await Ias(("MARGUERITE", D(2021, 12, 1), "EN_Valide"), ("MARGUERITE", D(2022, 2, 10), "EN_Envoye"));
			Toucher(selection, "PERLE", Historique);
			var ferme = TestApp.Ecran<AnimalHistoriqueViewModel>();
			// PERLE's history screen is opened and then closed; its list object is kept so the
			// test can later check it was not reloaded.
			var iasFerme = ferme.IAs;
			Instrumentation.PressBack();
			Toucher(selection, "MARGUERITE", Historique);
			var historique = TestApp.Ecran<AnimalHistoriqueViewModel>();
			var service = S<IIAService>();

			// Three rounds set the rating to 4. The 2022 sent one becomes EN_Renvoyer and is
			// saved. The 2021 validated one stays EN_Valide with rating 0 and is not saved. The
			// 2022 one again, already at 4, is unchanged and not saved.
			foreach (var (annee, attendu, gardee) in new[] { (2022, "EN_Renvoyer", false), (2021, "EN_Valide", true), (2022, "EN_Renvoyer", true) }) // modifiée, validée, inchangée
			{
				var avant = historique.IAs.Single(o => o.DateIA.Year == annee);
				Widget<MvxRecyclerView>(historique, Resource.Id.AnimalHistorique_IAs).GetChildAt(historique.IAs.IndexOf(avant)).PerformClick();
				var saisie = Saisie;
				Widget<RatingBar>(saisie, Resource.Id.SaisieIA_Note).Rating = 4;
				Cliquer(saisie, Resource.Id.SaisieIA_Enregistrer);
				Assert.DoesNotContain(saisie, MvxAndroidViewPresenter.Shown);
				var apres = historique.IAs.Single(o => o.DateIA.Year == annee); // l'historique s'est rechargé
				Assert.Equal(attendu, apres.CodeEtat);
				Assert.Equal(attendu == "EN_Valide" ? 0 : 4, apres.Note);
				// gardee holds when the stored DateMaj still equals the one read before the save.
				Assert.Equal(gardee, avant.DateMaj == (await service.GetAsync(avant.Id)).DateMaj);
			}
			Assert.Same(iasFerme, ferme.IAs); // l'historique fermé avant ne se recharge plus
			// Seul le commentaire changé : l'IA est enregistrée
			var commentee = historique.IAs.Single(o => o.DateIA.Year == 2022);
			Widget<MvxRecyclerView>(historique, Resource.Id.AnimalHistorique_IAs).GetChildAt(historique.IAs.IndexOf(commentee)).PerformClick();
			Widget<EditText>(Saisie, Resource.Id.SaisieIA_Commentaire).Text = "Chaleur nette";
			Cliquer(Saisie, Resource.Id.SaisieIA_Enregistrer);
			Assert.Equal("Chaleur nette", (await service.GetAsync(commentee.Id)).Commentaire);

			Instrumentation.PressBack();
			Toucher(selection, "MARGUERITE", Selectionner);
			Cliquer(await ListeIA(), Resource.Id.ListeIA_AddButton);
			var nouvelle = Saisie;
			Lignes(Proposes(nouvelle, "LINDO"))[0].PerformClick();
			Dater(nouvelle, D(2022, 2, 10)); // déjà une IA ce jour-là
			Cliquer(nouvelle, Resource.Id.SaisieIA_Enregistrer);
			// The duplicate date is refused with the SQL error alert, and the entry stays open for
			// another try.
			Assert.Contains(UserDialogs.Shown, o => o.StartsWith($"[alert] {ErreurSQL}"));
			Dater(nouvelle, D(2022, 2, 11));
			Cliquer(nouvelle, Resource.Id.SaisieIA_Enregistrer);
			// After a new date the save succeeds without a second SQL alert, giving MARGUERITE
			// three inseminations.
			Assert.Single(UserDialogs.Shown, o => o.StartsWith($"[alert] {ErreurSQL}"));
			Assert.Equal(3, (await service.GetIAsVacheAsync("FR", "3512345001")).Count);
		}
	}
}
