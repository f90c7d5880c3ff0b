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
using Xamarin.Essentials;
using Xunit;

namespace TelraDex.Tests
{
	/// <summary>Vaches, création, historique, liste et saisie des IA, pilotés comme l'utilisateur après le lanceur.</summary>
	public class ScreenTests
	{
		private static T S<T>() where T : class => Mvx.IoCProvider.Resolve<T>();

		private static async Task<T> Ouvrir<T>(MenuViewModel menu, int item) where T : class, IMvxViewModel
		{
			await menu.ItemMenuSelectedCommand.ExecuteAsync(menu.MenuItems[item]);
			return TestApp.Ecran<T>();
		}

		// Connecté en version complète, la sélection des vaches ouverte sur le cheptel 35123456.
		private static async Task<(MenuViewModel, AnimalSelectionViewModel)> Cheptel()
		{
			await TestApp.Connecter();
			var menu = TestApp.Ecran<MenuViewModel>();
			var selection = await Ouvrir<AnimalSelectionViewModel>(menu, 0);
			await selection.CheptelSelectedCommand.ExecuteAsync(selection.Cheptels[0]);
			return (menu, selection);
		}

		// Touche une vache ; réponses à la feuille d'actions puis à la confirmation.
		private static async Task Toucher(AnimalSelectionViewModel ecran, string nom, params object[] reponses)
		{
			foreach (var reponse in reponses) UserDialogs.Answers.Enqueue(reponse);
			await ecran.AnimalSelectedCommand.ExecuteAsync(ecran.Animaux.Single(o => o.Nom == nom));
		}

		private static readonly Dictionary<string, string> Vaches = new Dictionary<string, string> { ["MARGUERITE"] = "3512345001", ["NOISETTE"] = "3512345002", ["PERLE"] = "3512345003", ["ROSETTE"] = "2265432101" };

		// Des IA déjà enregistrées par l'IAService (taureau JOCKO) : (vache, date, état).
		private static async Task Ias(params (string nom, DateTime date, string etat)[] ias)
		{
			var cheptels = await S<ICheptelService>().GetAllAsync();
			foreach (var (nom, date, etat) in ias)
				await S<IIAService>().SaveAsync(new IADto { CheptelId = cheptels.Single(o => Vaches[nom].StartsWith(o.Numero[..2])).Id, CodePaysAnimal = "FR", NumeroOfficielAnimal = Vaches[nom], NomAnimal = nom,
					CodePaysTaureau = "FR", NumeroOfficielTaureau = "2997001234", NomTaureau = "JOCKO", CodeEtat = etat, CodeSexage = "NonSexe", DateIA = date, DateMaj = DateTime.Now });
		}

		// Taureaux, favoris et races du serveur, importés comme la synchronisation le fait.
		private static async Task Taureaux()
		{
			var synchro = S<SynchronisationService>();
			await synchro.SynchroniseTaureauxAsync(null, (t, n, p) => { }, (i, n) => { });
			await synchro.SynchroniseTaureauxFavorisAsync(null, (t, n, p) => { }, (i, n) => { });
			await synchro.SynchroniseRacesAsync(null, (t, n, p) => { }, (i, n) => { });
		}

		private static void Attendre(Func<bool> condition)
		{
			for (var fin = DateTime.Now.AddSeconds(5); !condition() && DateTime.Now < fin;) Thread.Sleep(20);
			Assert.True(condition());
		}

		private static void Vu(string ligne) => Assert.Contains(ligne, UserDialogs.Shown);

		private static void Alerte(string texte) => Vu($"[alert] {texte}");

		private static DateTime Jours(int n) => DateTime.Today.AddDays(-n);

		private static DateTime D(int annee, int mois, int jour) => new DateTime(annee, mois, jour);

		private static string Etats(IEnumerable<IADto> ias) => string.Join(" ", ias.Select(o => o.CodeEtat));

		private static SaisieIAViewModel Saisie => TestApp.Ecran<SaisieIAViewModel>();

		private static T Widget<T>(ListeIAViewModel ecran, int id) where T : View => TestApp.Vue(ecran).FindViewById<T>(id);

		// La ligne de la liste des IA qui montre cette IA.
		private static View Ligne(ListeIAViewModel ecran, IADto ia) => Widget<MvxRecyclerView>(ecran, Resource.Id.ListeIA_RecyclerView).GetChildAt(ecran.IAs.IndexOf(ia));

		// Les IA de l'écran ont ces états, et ses lignes les montrent.
		private static void Listees(ListeIAViewModel ecran, string etats)
		{
			var liste = Widget<MvxRecyclerView>(ecran, Resource.Id.ListeIA_RecyclerView);
			IEnumerable<string> Lignes() => Enumerable.Range(0, liste.ChildCount).Select(i => liste.GetChildAt(i).FindViewById<TextView>(Resource.Id.ListeIAItem_Etat).Text);
			Attendre(() => ecran.IAs != null && Etats(ecran.IAs) == etats && Lignes().SequenceEqual(ecran.IAs.Select(o => o.Etat.Caption)));
		}

		[Fact]
		public async Task VacheChoisieDansSonCheptelFiltreeTrieeSupprimee()
		{
			var (_, ecran) = await Cheptel();
			Assert.Equal(new[] { "35123456", "22654321" }, ecran.Cheptels.Select(o => o.Numero));
			Assert.Equal(new[] { "MARGUERITE", "NOISETTE", "PERLE" }, ecran.Animaux.Select(o => o.Nom));
			ecran.Filter = "N"; // un seul caractère : ignoré
			Assert.Equal(3, ecran.Animaux.Count);
			ecran.Filter = "noi";
			Assert.Equal("NOISETTE", Assert.Single(ecran.Animaux).Nom);
			ecran.Filter = "";
			foreach (var attendu in new[] { "5001 5002 5003", "5003 5002 5001" })
			{
				await ecran.SortNumericCommand.ExecuteAsync();
				Assert.Equal(attendu, string.Join(" ", ecran.Animaux.Select(o => o.NumeroTravail)));
			}

			await Toucher(ecran, "PERLE", Supprimer, false);
			Assert.Equal(3, ecran.Animaux.Count);
			await Toucher(ecran, "PERLE", Supprimer, true);
			Assert.Equal(new[] { "NOISETTE", "MARGUERITE" }, ecran.Animaux.Select(o => o.Nom)); // le tri choisi est gardé
			Vu($"[toast] {Animal_SuppressionOK}");

			await Toucher(ecran, "NOISETTE", Selectionner);
			Assert.Equal("NOISETTE", S<ContextService>().AnimalSelected.Nom);
			Assert.DoesNotContain(ecran, MvxAndroidViewPresenter.Shown);
		}

		[Fact]
		public async Task VacheEtTaureauCreesSelonLePaysNumeroDejaPrisRefuse()
		{
			var (menu, selection) = await Cheptel();
			await Taureaux();
			var ajout = selection.AddCommand.ExecuteAsync();
			var vache = TestApp.Ecran<AnimalCreationViewModel>();
			Assert.Equal("FR", vache.SelectedPays.Code);
			(vache.NumeroAnimal, vache.NumeroTravail, vache.Nom) = ("351234", "50", "VIOLETTE");
			vache.AnimalCreationCommand.Execute();
			Alerte(AnimalCreation_CorrigerErreurs);
			Assert.Equal(string.Format(AnimalCreation_MessageLongueur, 4, 4), Assert.Single(vache.NumeroTravailErrors).Message);
			(vache.NumeroAnimal, vache.NumeroTravail) = ("3512345001", "5009"); // le numéro de MARGUERITE
			vache.AnimalCreationCommand.Execute();
			Alerte(NumeroAnimalDejaAttribue);
			vache.SelectedPays = vache.Pays.Single(o => o.Code == "BE"); // ailleurs : 1 à 15 et 1 à 5 chiffres
			(vache.NumeroAnimal, vache.NumeroTravail) = ("351234", "50");
			vache.AnimalCreationCommand.Execute();
			await ajout;
			Assert.Equal("VIOLETTE", selection.Animaux.Single(o => o.IsSelected).Nom);
			Assert.Equal(4, selection.Animaux.Count);

			(await Ouvrir<ListeIAViewModel>(menu, 2)).AddCommand.Execute();
			var saisie = Saisie;
			var creation = saisie.TaureauAddCommand.ExecuteAsync();
			var taureau = TestApp.Ecran<AnimalCreationViewModel>();
			(taureau.NumeroAnimal, taureau.NumeroTravail, taureau.Nom) = ("2997001234", "1234", "JOCKO"); // déjà au catalogue
			taureau.AnimalCreationCommand.Execute();
			Assert.Equal(2, UserDialogs.Shown.Count(o => o == $"[alert] {NumeroAnimalDejaAttribue}"));
			(taureau.NumeroAnimal, taureau.NumeroTravail, taureau.Nom) = ("2997009999", "9999", "TONNERRE");
			taureau.SelectedRace = taureau.Races.Single(o => o.StartsWith("56 "));
			taureau.AnimalCreationCommand.Execute();
			await creation;
			var cree = Assert.IsType<TaureauDto>(saisie.TaureauSelected);
			Assert.True(cree.Local);
			Assert.Equal("56", cree.Race);
			saisie.CurrentTaureauTextHint = "tonn";
			Assert.True(Assert.Single(saisie.TaureauxSuggestions).IsFromFavoris); // favori du cheptel
		}

		[Fact]
		public async Task HistoriqueIAsDepuisLeDernierVelageEtMedias()
		{
			var (_, ecran) = await Cheptel();
			await Ias(("MARGUERITE", D(2021, 5, 3), "EN_Valide"), ("MARGUERITE", D(2021, 12, 1), "EN_Valide"), ("MARGUERITE", D(2022, 2, 10), "EN_Envoye"),
				("PERLE", D(2022, 3, 1), "EN_Valide"), ("PERLE", D(2022, 4, 2), "EN_Envoye"));
			foreach (var nom in new[] { "20220210101010_3512345001.png", "20220210101011_3512345001.mp4" })
				await S<IMediaService>().AddAsync(new MediaDto(nom, ecran.Cheptels[0].Id, "FR", "3512345001"));
			await Toucher(ecran, "MARGUERITE", Historique);
			var historique = TestApp.Ecran<AnimalHistoriqueViewModel>();
			Assert.Equal(new[] { 2022, 2021, 2021 }, historique.IAs.Select(o => o.DateIA.Year));
			Assert.Equal(new[] { D(2021, 12, 1), D(2022, 2, 10) }, historique.IaSinceVelage.Select(o => o.DateIA)); // vêlage du 02/10/2021
			Assert.True(historique.ShowLastIA);
			Assert.Equal($"{D(2022, 2, 10).ToShortDateString()}  IA 2  131{Nb_jours_abrev}  JOCKO", historique.InfoDerniereIA);
			Assert.StartsWith(string.Format(FicVache_Media, 2), historique.MediasConnus);
			await historique.Close();

			await Toucher(ecran, "PERLE", Historique); // jamais vêlé
			historique = TestApp.Ecran<AnimalHistoriqueViewModel>();
			Assert.Equal(2, historique.IaSinceVelage.Count);
			Assert.False(historique.ShowLastIA);
			Assert.StartsWith(string.Format(FicVache_Media, 0), historique.MediasConnus);
		}

		[Fact]
		public async Task IAsParCheptelFiltreesRechercheesTriees()
		{
			await TestApp.Connecter();
			var menu = TestApp.Ecran<MenuViewModel>();
			await Ias(("MARGUERITE", Jours(3), "EN_EnAttente"), ("NOISETTE", Jours(10), "EN_Envoye"), ("MARGUERITE", Jours(40), "EN_Valide"),
				("MARGUERITE", D(2021, 12, 1), "EN_Erreur"), ("ROSETTE", Jours(5), "EN_EnAttente"));
			var ecran = await Ouvrir<ListeIAViewModel>(menu, 2); // cheptel choisi ensuite sur l'écran
			Assert.Contains(UserDialogs.Shown, o => o.Contains(SaisieIA_SynchroQuestion)); // pas de taureau : Non
			var cheptel = Widget<MvxSpinner>(ecran, Resource.Id.ListeIA_Cheptel);
			cheptel.SetSelection(0);
			Listees(ecran, "EN_EnAttente EN_Envoye EN_Valide EN_Erreur");
			foreach (var (filtre, attendu) in new[] { (Resource.Id.ListeIA_DernierMois, "EN_EnAttente EN_Envoye"), (Resource.Id.ListeIA_EnErreur, "EN_Erreur"), (Resource.Id.ListeIA_NonTransmise, "EN_EnAttente EN_Erreur") })
			{
				var coche = Widget<CheckBox>(ecran, filtre);
				coche.PerformClick();
				Listees(ecran, attendu);
				coche.PerformClick();
			}
			Listees(ecran, "EN_EnAttente EN_Envoye EN_Valide EN_Erreur");
			Widget<View>(ecran, Resource.Id.ListeIA_Tri).PerformClick();
			Listees(ecran, "EN_Erreur EN_Valide EN_Envoye EN_EnAttente");

			var recherche = (SearchView)Instrumentation.Current.OptionsMenu.FindItem(Resource.Id.actionsMenu_SearchField).ActionView;
			recherche.SetQuery("noi", false);
			Listees(ecran, "EN_Envoye");
			Assert.Equal("NOISETTE", Assert.Single(ecran.IAs).NomAnimal);
			recherche.SetQuery("n", false); // un seul caractère : tout revient
			Assert.Equal(4, ecran.IAs.Count);

			cheptel.SetSelection(1);
			Listees(ecran, "EN_EnAttente");
			Assert.Equal("ROSETTE", Assert.Single(ecran.IAs).NomAnimal);
		}

		[Fact]
		public async Task IAEnregistreeErreurIgnoreeSupprimeeSansTaureauRefusee()
		{
			var (menu, selection) = await Cheptel();
			await Taureaux();
			await Ias(("MARGUERITE", D(2021, 12, 1), "EN_Erreur"));
			await Toucher(selection, "MARGUERITE", Selectionner);
			var liste = await Ouvrir<ListeIAViewModel>(menu, 2);
			Widget<View>(liste, Resource.Id.ListeIA_AddButton).PerformClick();
			var saisie = Saisie;
			Assert.Equal("MARGUERITE", saisie.Vache.Nom);
			saisie.SaisieIASaveCommand.Execute();
			Alerte(AnimalCreation_CorrigerErreurs);

			var recherche = saisie.VacheSearchCommand.ExecuteAsync();
			var choix = TestApp.Ecran<AnimalSelectionViewModel>();
			Assert.True(choix.SearchOnly);
			await choix.CheptelSelectedCommand.ExecuteAsync(choix.Cheptels[0]);
			await Toucher(choix, "NOISETTE");
			await recherche;
			Assert.Equal("NOISETTE", saisie.Vache.Nom);
			saisie.CurrentTaureauTextHint = "29";
			Assert.Empty(saisie.TaureauxSuggestions);
			saisie.CurrentTaureauTextHint = "2997";
			Assert.Equal(new[] { "JOCKO", "KIRCHNER", "LINDO" }, saisie.TaureauxSuggestions.Select(o => o.Nom)); // le favori d'abord
			saisie.TaureauSelected = saisie.TaureauxSuggestions[1];
			UserDialogs.Answers.Enqueue(Jours(1));
			saisie.ShowDatePicker.Execute();
			saisie.Note = 3;
			saisie.SaisieIASaveCommand.Execute();
			var ia = liste.IAs.Single(o => o.NomAnimal == "NOISETTE");
			Assert.Equal(("EN_EnAttente", "KIRCHNER", Jours(1), 3), (ia.CodeEtat, ia.NomTaureau, ia.DateIA, ia.Note));
			var principal = TestApp.Ecran<MainViewModel>();
			Assert.Equal(2, await principal.getNombreIaToSend());

			Ligne(liste, liste.IAs.Single(o => o.CodeEtat == "EN_Erreur")).PerformClick(); // touchée pour la modifier
			saisie = Saisie;
			saisie.IgnoreError();
			saisie.SaisieIASaveCommand.Execute();
			Assert.Equal("EN_Ignore", liste.IAs.Single(o => o.NomAnimal == "MARGUERITE").CodeEtat);
			Assert.Equal(1, await principal.getNombreIaToSend());

			Ligne(liste, liste.IAs.Single(o => o.NomAnimal == "NOISETTE")).PerformClick();
			saisie = Saisie;
			saisie.Delete(); // Non
			Assert.Equal(2, liste.IAs.Count);
			UserDialogs.Answers.Enqueue(true);
			saisie.Delete();
			Attendre(() => liste.IAs.Count == 1);
			Vu($"[toast] {SaisieIA_Supprime}");
		}

		// Les règles de la saisie d'IA
		[Fact]
		public async Task IAModifieeRenvoyeeSaufValideeOuInchangeeDoublonRefuseSansBloquer()
		{
			var (menu, selection) = await Cheptel();
			await Taureaux();
			await Ias(("MARGUERITE", D(2021, 12, 1), "EN_Valide"), ("MARGUERITE", D(2022, 2, 10), "EN_Envoye"));
			await Toucher(selection, "MARGUERITE", Historique);
			var historique = TestApp.Ecran<AnimalHistoriqueViewModel>();
			var service = S<IIAService>();

			foreach (var (annee, attendu, gardee) in new[] { (2022, "EN_Renvoyer", false), (2021, "EN_Valide", true), (2022, "EN_Renvoyer", true) }) // modifiée, validée, inchangée
			{
				var avant = historique.IAs.Single(o => o.DateIA.Year == annee);
				await historique.IASelectedCommand.ExecuteAsync(avant);
				var saisie = Saisie;
				saisie.Note = 4;
				saisie.SaisieIASaveCommand.Execute();
				Assert.DoesNotContain(saisie, MvxAndroidViewPresenter.Shown);
				var apres = historique.IAs.Single(o => o.DateIA.Year == annee); // l'historique s'est rechargé
				Assert.Equal(attendu, apres.CodeEtat);
				Assert.Equal(attendu == "EN_Valide" ? 0 : 4, apres.Note);
				Assert.Equal(gardee, avant.DateMaj == (await service.GetAsync(avant.Id)).DateMaj);
			}

			await historique.Close();
			await Toucher(selection, "MARGUERITE", Selectionner);
			(await Ouvrir<ListeIAViewModel>(menu, 2)).AddCommand.Execute();
			var nouvelle = Saisie;
			nouvelle.CurrentTaureauTextHint = "LINDO";
			nouvelle.TaureauSelected = nouvelle.TaureauxSuggestions[0];
			nouvelle.Date = D(2022, 2, 10); // déjà une IA ce jour-là
			nouvelle.SaisieIASaveCommand.Execute();
			Assert.Contains(UserDialogs.Shown, o => o.StartsWith($"[alert] {ErreurSQL}"));
			nouvelle.Date = D(2022, 2, 11);
			nouvelle.SaisieIASaveCommand.Execute();
			Assert.Single(UserDialogs.Shown, o => o.StartsWith($"[alert] {ErreurSQL}"));
			Assert.Equal(3, (await service.GetIAsVacheAsync("FR", "3512345001")).Count);
		}
	}
}
