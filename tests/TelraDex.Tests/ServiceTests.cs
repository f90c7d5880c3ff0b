using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using TelraDex.Common.Exceptions;
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Resources;
using TelraDex.Service.Animal;
using TelraDex.Service.Cheptel;
using TelraDex.Service.IA;
using TelraDex.Service.Media;
using TelraDex.Service.Utilisateur;
using Xunit;

namespace TelraDex.Tests
{
	/// <summary>
	/// Les travaux de données des écrans et de la synchronisation, par les services du projet, sur une vraie base SQLite.
	/// </summary>
	public class ServiceTests
	{
		internal const string FR = "dd69007c-0510-4bf1-a198-d85198fcda48";
		internal const string Login = "eleveur@telradex.fr";
		internal static readonly ILoggerProvider Log = NullLoggerProvider.Instance;

		/// <summary>L'utilisateur puis son cheptel, comme les étapes 3 et 4 de la synchronisation.</summary>
		internal static async Task<string> CheptelAsync(TelraDexContext db, params string[] numeros)
		{
			await new UtilisateurService(db, Log).SaveAsync(new UtilisateurDto { Id = Guid.NewGuid().ToString(), Login = Login, DateMaj = DateTime.Now });
			var cheptels = numeros.DefaultIfEmpty("35123456").Select(o => new CheptelDto { Id = Guid.NewGuid().ToString(), Numero = o, PaysId = FR, DateMaj = DateTime.Now }).ToList();
			await new CheptelService(db, Log).SaveRangeWithUtilisateurAsync(cheptels, Login);
			return cheptels[0].Id;
		}

		[Fact]
		public async Task HerdsAreSavedWithTheirUserLinkAndListed()
		{
			using var db = TestDb.Create();
			var service = new CheptelService(db, Log);

			var id = await CheptelAsync(db, "35123456", "99999999");

			var cheptel = Assert.Single(await service.GetAllAsync());
			Assert.Equal((id, "35123456", "FR"), (cheptel.Id, cheptel.Numero, cheptel.Pays.Code));
			var liens = await service.GetAllCheptelUtilisateurAsync(Login);
			Assert.Equal(new[] { "35123456", "99999999" }, liens.Select(o => o.Cheptel.Numero).OrderBy(o => o));
			Assert.All(liens, o => Assert.Equal(Login, o.Utilisateur.Login));
		}

		[Fact]
		public async Task CowsAreSavedWithPresencesAndCalvingsAndListedPerHerd()
		{
			using var db = TestDb.Create();
			var cheptelId = await CheptelAsync(db);
			var service = new AnimalService(db, Log);
			AnimalDto Vache(string numero, DateTime? sortie) => new AnimalDto
			{
				Id = Guid.NewGuid().ToString(), DateMaj = DateTime.Now, Nom = "MARGUERITE", NumeroOfficiel = numero, PaysId = FR, CheptelId = cheptelId,
				Presences = new List<PresenceDto> { new PresenceDto { CheptelId = cheptelId, DateEntree = DateTime.Today.AddYears(-3), DateSortie = sortie } },
				HistoriqueVelages = new List<HistoriqueVelageDto> { new HistoriqueVelageDto { Id = Guid.NewGuid().ToString(), DateMaj = DateTime.Now, CheptelId = cheptelId, DateVelage = new DateTime(2024, 3, 1) } },
			};
			var presente = Vache("FR3512345678", null);
			var sortie = Vache("FR3587654321", DateTime.Today.AddDays(-1));
			foreach (var vache in new[] { presente, sortie })
			{
				vache.Presences[0].AnimalId = vache.Id;
				vache.HistoriqueVelages[0].AnimalId = vache.Id;
			}

			await service.SaveRangeAsync(new List<AnimalDto> { presente, sortie });
			await service.SaveRangeAsync(new List<AnimalDto> { presente }); // synchronisation suivante : la vache revient du serveur
			db.ChangeTracker.Clear();

			var vaches = await service.GetAllForCheptelAsync(cheptelId);
			var listee = Assert.Single(vaches);
			Assert.Equal(("FR3512345678", "FR"), (listee.NumeroOfficiel, listee.Pays.Code));
			Assert.Equal(new DateTime(2024, 3, 1), Assert.Single(listee.HistoriqueVelages).DateVelage);
			Assert.Single(db.Presences.Where(o => o.AnimalId == presente.Id));
		}

		[Fact]
		public async Task InseminationIsSavedListedAndCountedAsToSend()
		{
			using var db = TestDb.Create();
			var cheptelId = await CheptelAsync(db);
			var service = new IAService(db, Log);

			await service.SaveAsync(new IADto
			{
				Id = Guid.NewGuid().ToString(), DateMaj = DateTime.Now, DateIA = DateTime.Today, CheptelId = cheptelId, CodeEtat = "EN_EnAttente", CodeSexage = "Femelle",
				CodePaysAnimal = "FR", NumeroOfficielAnimal = "FR3512345678", NomAnimal = "MARGUERITE", CodePaysTaureau = "FR", NumeroOfficielTaureau = "FR2234567890", Note = 3,
			});
			db.ChangeTracker.Clear();

			var ia = Assert.Single(await service.GetIAsAsync(cheptelId));
			Assert.Equal(("EN_EnAttente", "Femelle", "35123456", 3), (ia.Etat.Code, ia.Sexage.Code, ia.Cheptel.Numero, ia.Note));
			Assert.Equal(1, await service.NumberAIToSend());
			var aEnvoyer = Assert.Single(await service.GetAllASynchroniserAsync(withCheptel: true, getDeported: false));
			Assert.Equal(("FR3512345678", "FR"), (aEnvoyer.NumeroOfficielAnimal, aEnvoyer.Cheptel.Pays.Code));
		}

		[Fact]
		public async Task MediaIsSavedNotedAndFlaggedDeleted()
		{
			using var db = TestDb.Create();
			var cheptelId = await CheptelAsync(db);
			await new AnimalService(db, Log).AddAsync(new AnimalDto { NumeroOfficiel = "FR3512345678", PaysId = FR, CheptelId = cheptelId }, cheptelId, DateTime.Today);
			var service = new MediaService(db, Log);

			var media = await service.AddAsync(new MediaDto("20240501102030_FR3512345678.png", cheptelId, "FR", "FR3512345678"));
			Assert.Equal(media.Id, Assert.Single(await service.GetAllAsync(Login)).Id);

			await service.UpdateMediaNoteAsync(media.Id, "chaleurs"); // pas encore envoyé : il part avec sa note
			Assert.Equal("chaleurs", Assert.Single(await service.GetMediasAEnvoyerAsync(true)).Note);
			Assert.Empty(await service.GetAllIdModifiedAsync(Login));
			await service.SetEnvoyeAsync(media.Id);
			await service.UpdateMediaNoteAsync(media.Id, "chaleurs 2"); // déjà envoyé : la note suit seule
			Assert.Equal(new[] { media.Id }, await service.GetAllIdModifiedAsync(Login));
			Assert.Empty(await service.GetMediasAEnvoyerAsync(true));

			await service.DeleteAsync(media.Id, logical: true, modified: false);
			db.ChangeTracker.Clear();

			Assert.Equal(new[] { media.Id }, await service.GetAllIdDeletedAsync(Login));
			Assert.Empty(await service.GetAllAsync(Login));
			Assert.Equal(0, service.GetNbMedias(db.Animaux.Single().Id)); // l'historique de la vache ne compte plus le média supprimé
		}

		[Fact]
		public async Task DuplicateOfficialNumberIsRefused()
		{
			using var db = TestDb.Create();
			var cheptelId = await CheptelAsync(db);
			var service = new AnimalService(db, Log);
			await service.AddAsync(new AnimalDto { NumeroOfficiel = "FR3512345678", PaysId = FR, CheptelId = cheptelId }, cheptelId, DateTime.Today);

			var erreur = await Assert.ThrowsAsync<MetierException>(() => service.AddAsync(new AnimalDto { NumeroOfficiel = "FR3512345678", PaysId = FR, CheptelId = cheptelId }, cheptelId, DateTime.Today));

			Assert.Equal(AppResources.NumeroAnimalDejaAttribue, erreur.Message);
			Assert.Single(db.Animaux);
		}
	}
}
