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
using MvvmCross.Navigation;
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
		private const string Fr = "dd69007c-0510-4bf1-a198-d85198fcda48", Cheptel1 = "3025684b-6f36-4ba2-9c24-093f16ddc3b0", Cheptel2 = "8737449d-1a97-4916-800e-1aead74d0ba6";
		private const string Jocko = "85c5649a-fccc-4f4c-b1d8-5eb2da39359a", Majestic = "d080c7fd-dfbc-4303-a464-b885428c3b59", Kirchner = "3d43e15c-5da8-4485-b2fd-1e6fc06f7c16", Oscar = "a9b8038d-4e15-4a95-ab22-8082389347ae";

		private static async Task<T> Ouvrir<T>(MenuViewModel menu, string titre) where T : class, MvvmCross.ViewModels.IMvxViewModel
		{
			await menu.ItemMenuSelectedCommand.ExecuteAsync(menu.MenuItems.Single(o => o.Label == titre));
			return TestApp.Ecran<T>();
		}

		private static T Service<T>() where T : class => Mvx.IoCProvider.Resolve<T>();

		private static async Task Attendre(Func<bool> condition)
		{
			for (int i = 0; i < 200 && !condition(); i++) await Task.Delay(50);
			Assert.True(condition());
		}

		/// <summary>Races et taureaux par la synchronisation ; les favoris (ceux du serveur partagé varient) ajoutés comme par l'utilisateur.</summary>
		private static async Task<MenuViewModel> ConnecterAvecTaureaux(params (string taureau, string cheptel)[] favoris)
		{
			await TestApp.Connecter();
			var menu = TestApp.Ecran<MenuViewModel>();
			var synchro = Service<SynchronisationService>();
			Action<long?, long, double?> telechargement = (a, b, c) => { };
			await synchro.SynchroniseRacesAsync(null, telechargement, (a, b) => { });
			await synchro.SynchroniseTaureauxAsync(null, telechargement, (a, b) => { });
			foreach (var (taureau, cheptel) in favoris)
				await Service<ITaureauCheptelService>().CreateTaureauFavoris(taureau, cheptel);
			return menu;
		}

		/// <summary>Photos et vidéo enregistrées comme par l'endoscope (fichier daté, ligne Media), puis la galerie.</summary>
		private static async Task<(GalerieViewModel, RecyclerView, string)> OuvrirGalerie()
		{
			await TestApp.Connecter();
			var menu = TestApp.Ecran<MenuViewModel>();
			var dossier = Service<FileSystemService>().DossierMedias;
			var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
			foreach (var (nom, cheptel) in new[] { ("20240301101500_3512345001.png", Cheptel1), ("20240301120000_2265432101.png", Cheptel2),
				("20240302090000_3512345001.png", Cheptel1), ("20240302093000_2265432101.mp4", Cheptel2), ("20240303080000_3512345003.png", Cheptel1) })
			{
				await Service<IMediaService>().AddAsync(new MediaDto(nom, cheptel, "FR", nom.Substring(15, 10)));
				File.WriteAllBytes(Path.Combine(dossier, nom), png);
			}
			var ecran = await Ouvrir<GalerieViewModel>(menu, AppResources.Galerie_Titre);
			return (ecran, Widget<RecyclerView>(ecran, Resource.Id.Galerie_RecyclerView), dossier);
		}

		private static T Widget<T>(MvvmCross.ViewModels.IMvxViewModel ecran, int id) where T : View => TestApp.Vue(ecran).FindViewById<T>(id);

		/// <summary>Ce que montre la galerie : "# " et la date ou la vache des en-têtes, le libellé des médias.</summary>
		private static string Textes(RecyclerView liste) => string.Join("|", Enumerable.Range(0, liste.ChildCount).Select(liste.GetChildAt)
			.Select(o => o.FindViewById<TextView>(Resource.Id.tvDate) is TextView entete ? "# " + entete.Text : o.FindViewById<TextView>(Resource.Id.galleryItem_caption).Text));

		[Fact]
		public async Task FavorisParCheptelFiltresTriesEtRetires()
		{
			var menu = await ConnecterAvecTaureaux((Jocko, Cheptel1), (Kirchner, Cheptel1), (Oscar, Cheptel1), (Majestic, Cheptel2));
			var ecran = await Ouvrir<ListeTaureauxViewModel>(menu, AppResources.Synchro_Taureaux);
			string Noms() => string.Join(",", ecran.TaureauxFavoris.Select(o => o.Taureau.Nom));

			await ecran.CheptelSelectedCommand.ExecuteAsync(ecran.Cheptels.Single(o => o.Id == Cheptel2));
			Assert.Equal("MAJESTIC", Noms());
			await ecran.CheptelSelectedCommand.ExecuteAsync(ecran.Cheptels.Single(o => o.Id == Cheptel1));
			Assert.Equal("JOCKO,KIRCHNER,OSCAR", Noms());

			// Moins de trois caractères : pas de filtre ; le filtre se resserre puis s'élargit
			ecran.Filter = "29";
			Assert.Equal("JOCKO,KIRCHNER,OSCAR", Noms());
			ecran.Filter = "2997001";
			Assert.Equal("JOCKO", Noms());
			ecran.Filter = "29970";
			Assert.Equal("JOCKO,KIRCHNER", Noms());
			ecran.Filter = "";

			// Tri par race, croissant puis décroissant
			await ecran.SortNumericCommand.ExecuteAsync();
			Assert.Equal(("OSCAR,JOCKO,KIRCHNER", "{fa-sort-numeric-desc}"), (Noms(), ecran.TriIcone));
			await ecran.SortNumericCommand.ExecuteAsync();
			Assert.Equal(("JOCKO,KIRCHNER,OSCAR", "{fa-sort-numeric-asc}"), (Noms(), ecran.TriIcone));

			// Retirer un favori : Non ne change rien, OK le retire, même après un filtre
			UserDialogs.Answers.Enqueue(false);
			await ecran.TaureauFavoriCommand.ExecuteAsync(ecran.TaureauxFavoris[0]);
			Assert.Equal("JOCKO,KIRCHNER,OSCAR", Noms());
			UserDialogs.Answers.Enqueue(true);
			await ecran.TaureauFavoriCommand.ExecuteAsync(ecran.TaureauxFavoris[0]);
			ecran.Filter = "KIRCH";
			ecran.Filter = null;
			Assert.Equal("KIRCHNER,OSCAR", Noms());
			Assert.False((await Service<ITaureauCheptelService>().GetTaureauxFav(Cheptel1)).Single(o => o.Taureau.Nom == "JOCKO").IsFavori);
		}

		[Fact]
		public async Task TousLesTaureauxParPagesRechercheAjoutFavoriEtTaureauLocal()
		{
			var menu = await ConnecterAvecTaureaux((Jocko, Cheptel1), (Majestic, Cheptel2));
			// 1001 taureaux (deux pages) par l'import de la synchronisation
			var taureaux = Service<ITaureauService>();
			await taureaux.ImportSqlCsv(string.Join(Environment.NewLine, Enumerable.Range(0, 1001 - await taureaux.CountTaureauxAsync())
				.Select(i => $"{Guid.NewGuid()};2024-01-01T00:00:00;T{i:000};99000{i:00000};{i:0000};{Fr};{Fr};66;0")), (a, b) => { });
			var favoris = await Ouvrir<ListeTaureauxViewModel>(menu, AppResources.Synchro_Taureaux);
			await favoris.CheptelSelectedCommand.ExecuteAsync(favoris.Cheptels.Single(o => o.Id == Cheptel1));
			await favoris.AddCommand.ExecuteAsync();
			var ecran = TestApp.Ecran<ListeTaureauxExternesViewModel>();
			var notifies = new List<string>();
			ecran.PropertyChanged += (s, e) => notifies.Add(e.PropertyName);
			bool Favori(string nom) => ecran.Taureaux.Single(o => o.Nom == nom).IsFromFavoris == true;

			await ecran.CheptelSelectedCommand.ExecuteAsync(ecran.Cheptels.Single(o => o.Id == Cheptel2));
			Assert.True(Favori("MAJESTIC") && !Favori("JOCKO"));
			await ecran.CheptelSelectedCommand.ExecuteAsync(ecran.Cheptels.Single(o => o.Id == Cheptel1));
			Assert.True(Favori("JOCKO") && !Favori("MAJESTIC"));
			Assert.Equal((1000, false, true), (ecran.Taureaux.Count, ecran.EnablePagePrecedente, ecran.EnablePageSuivante));
			await ecran.PageSuivanteCommand.ExecuteAsync();
			Assert.Equal((2, 1, true, false), (ecran.Page, ecran.Taureaux.Count, ecran.EnablePagePrecedente, ecran.EnablePageSuivante));
			Assert.Contains("Page", notifies);
			await ecran.PagePrecedenteCommand.ExecuteAsync();
			Assert.Equal((1, 1000), (ecran.Page, ecran.Taureaux.Count));

			// Recherche, puis ajout aux favoris : Non, OK, puis un taureau déjà favori ne demande rien
			ecran.Filter = "kirch";
			await Attendre(() => ecran.Taureaux.Count == 1);
			var kirchner = ecran.Taureaux[0];
			UserDialogs.Answers.Enqueue(false);
			await ecran.TaureauCommand.ExecuteAsync(kirchner);
			Assert.Null(kirchner.IsFromFavoris);
			notifies.Clear();
			UserDialogs.Answers.Enqueue(true);
			await ecran.TaureauCommand.ExecuteAsync(kirchner);
			Assert.True(kirchner.IsFromFavoris == true && notifies.Contains("Taureaux"));
			ecran.Filter = "";
			await Attendre(() => ecran.Taureaux.Count == 1000);
			var questions = UserDialogs.Shown.Count;
			await ecran.TaureauCommand.ExecuteAsync(ecran.Taureaux.Single(o => o.Nom == "KIRCHNER"));
			Assert.Equal(questions, UserDialogs.Shown.Count);

			// Un taureau local, favori du cheptel
			var creation = ecran.AddCommand.ExecuteAsync();
			var local = TestApp.Ecran<AnimalCreationViewModel>();
			await Attendre(() => local.Races?.Count > 1);
			(local.NumeroAnimal, local.NumeroTravail, local.Nom) = ("3599000123", "0123", "VAILLANT");
			local.SelectedRace = local.Races.First(o => o.StartsWith("66"));
			local.AnimalCreationCommand.Execute();
			await creation;
			await Service<IMvxNavigationService>().Close(ecran);
			await Attendre(() => favoris.TaureauxFavoris.Count == 3);
			Assert.Equal("JOCKO,KIRCHNER,VAILLANT", string.Join(",", favoris.TaureauxFavoris.Select(o => o.Taureau.Nom)));
		}

		[Fact]
		public async Task GalerieTrieeParVacheSelectionSupprimeeFiltreeEtPartage()
		{
			var (ecran, liste, dossier) = await OuvrirGalerie();
			Assert.Equal("# 03/03/2024|08:00:00 - 3512345003|# 02/03/2024|09:30:00 - 2265432101|09:00:00 - 3512345001|# 01/03/2024|12:00:00 - 2265432101|10:15:00 - 3512345001", Textes(liste));
			Assert.Equal("0:00 {md-play-circle-filled}", liste.GetChildAt(3).FindViewById<TextView>(Resource.Id.galleryItem_imageType).Text);
			Widget<CheckBox>(ecran, Resource.Id.Galerie_TriParAnimal).PerformClick();
			Assert.Equal("# 2265432101|09:30:00|12:00:00|# 3512345001|09:00:00|10:15:00|# 3512345003|08:00:00", Textes(liste));

			// Sélection multiple (appui long) des deux médias de 3512345001 ; Non, puis Oui les supprime
			var selection = Widget<View>(ecran, Resource.Id.Galerie_Selection);
			Assert.Equal(ViewStates.Gone, selection.Visibility);
			liste.GetChildAt(4).PerformLongClick();
			liste.GetChildAt(4).PerformClick();
			liste.GetChildAt(5).PerformClick();
			Assert.Equal("{md-check-circle}", liste.GetChildAt(5).FindViewById<TextView>(Resource.Id.galleryItem_Checkbox).Text);
			Assert.Equal((ViewStates.Visible, "2"), (selection.Visibility, Widget<TextView>(ecran, Resource.Id.Galerie_NbSelection).Text));
			var supprimer = Widget<Button>(ecran, Resource.Id.Galerie_Supprimer);
			UserDialogs.Answers.Enqueue(false);
			supprimer.PerformClick();
			Assert.Equal(8, liste.ChildCount);
			UserDialogs.Answers.Enqueue(true);
			supprimer.PerformClick();
			await Attendre(() => Textes(liste) == "# 2265432101|09:30:00|12:00:00|# 3512345003|08:00:00");
			Assert.False(File.Exists(Path.Combine(dossier, "20240301101500_3512345001.png")));
			Assert.Equal('S', (await Service<IMediaService>().GetByFileNameAsync("20240301101500_3512345001.png")).Suppression);

			// Une vache choisie dans la sélection (recherche seule) filtre la galerie
			Widget<Button>(ecran, Resource.Id.Galerie_Animal).PerformClick();
			var choix = TestApp.Ecran<AnimalSelectionViewModel>();
			Assert.True(choix.SearchOnly);
			await choix.CheptelSelectedCommand.ExecuteAsync(choix.Cheptels.Single(o => o.Id == Cheptel2));
			await choix.AnimalSelectedCommand.ExecuteAsync(choix.Animaux.Single(o => o.Nom == "ROSETTE"));
			await Attendre(() => Textes(liste) == "# 2265432101|09:30:00|12:00:00");
			Assert.Equal("2265432101", Widget<TextView>(ecran, Resource.Id.Galerie_Filtre).Text);

			// Partage d'un fichier, par le FileProvider de l'application
			var chemin = ecran.Medias[2].FullPath;
			Instrumentation.RunOnMainThread(() => ((BaseMvxActivity)Instrumentation.Current).EnvoyerFichier(chemin));
			var partage = Instrumentation.StartedIntents.Last();
			var copie = Path.Combine(TestApp.Dossier, "files", "partage", Path.GetFileName(chemin));
			Assert.Equal((Intent.ActionSend, "*/*"), (partage.Action, partage.Type));
			Assert.Equal("content://com.telradex.app.fileprovider/root" + copie, partage.GetParcelableExtra(Intent.ExtraStream).ToString());
			Assert.True(File.Exists(copie));
		}

		[Fact]
		public async Task UnePhotoVueCommenteeEtSupprimeeHorsDeLaGalerie()
		{
			var (galerie, liste, dossier) = await OuvrirGalerie();
			liste.GetChildAt(1).PerformClick();
			var ecran = TestApp.Ecran<GalerieMediaViewModel>();
			await Attendre(() => ecran.Media != null);
			var chemin = Path.Combine(dossier, "20240303080000_3512345003.png");
			Assert.Equal(chemin, ecran.MediaPath);
			Assert.NotNull(Widget<ImageView>(ecran, Resource.Id.GalerieMedia_Image).Drawable);
			Assert.Equal(ViewStates.Gone, Widget<View>(ecran, Resource.Id.GalerieMedia_Video).Visibility);

			// Commentaire : Annuler ne change rien, puis le texte saisi est montré et gardé pour la synchronisation
			var commenter = Widget<Button>(ecran, Resource.Id.GalerieMedia_Commenter);
			var note = Widget<TextView>(ecran, Resource.Id.GalerieMedia_Note);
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
			await Attendre(() => Textes(liste) == "# 02/03/2024|09:30:00 - 2265432101|09:00:00 - 3512345001|# 01/03/2024|12:00:00 - 2265432101|10:15:00 - 3512345001");
			Assert.Equal(galerie, MvxAndroidViewPresenter.Current);
			Assert.False(File.Exists(chemin));
			Assert.Equal('S', (await Service<IMediaService>().GetByFileNameAsync("20240303080000_3512345003.png")).Suppression);
			Assert.Contains("[toast] " + AppResources.MediaSupprime, UserDialogs.Shown);
		}
	}
}
