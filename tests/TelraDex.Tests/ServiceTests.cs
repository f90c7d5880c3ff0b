/*
 * Drives the user, herd, organism, animal and media services against a database made fresh by each
 * test, and checks what they store and read back. CheptelAsync seeds the same user and herd that
 * most tests build on. Tests that read after saving first clear the change tracker, so the results
 * come from the database and not from entities still held in memory. Every service shares the one
 * context and the null logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Model;
using TelraDex.Service.Animal;
using TelraDex.Service.Cheptel;
using TelraDex.Service.Media;
using TelraDex.Service.RefLienOrganisme;
using TelraDex.Service.Utilisateur;
using Xunit;

namespace TelraDex.Tests
{
	/// <summary>
	/// Les règles de données des vaches et des médias que la synchronisation suit, par les services du projet, sur une vraie base SQLite.
	/// </summary>
	public class ServiceTests
	{
		internal const string FR = "dd69007c-0510-4bf1-a198-d85198fcda48";
		internal const string Login = "eleveur@telradex.fr";
		/// <summary>
		/// Services get a logger provider that discards everything, so the tests depend only on the
		/// stored data.
		/// </summary>
		internal static readonly ILoggerProvider Log = NullLoggerProvider.Instance;

		/// <summary>L'utilisateur puis son cheptel 35123456, comme les étapes 3 et 4 de la synchronisation.</summary>
		internal static async Task<string> CheptelAsync(TelraDexContext db)
		{
			// The user is saved first because the herd save below takes this login and links the
			// new herd to that user.
			await new UtilisateurService(db, Log).SaveAsync(new UtilisateurDto { Id = Guid.NewGuid().ToString(), Login = Login, DateMaj = DateTime.Now });
			var cheptel = new CheptelDto { Id = Guid.NewGuid().ToString(), Numero = "35123456", PaysId = FR, DateMaj = DateTime.Now };
			await new CheptelService(db, Log).SaveRangeWithUtilisateurAsync(new List<CheptelDto> { cheptel }, Login);
			return cheptel.Id;
		}

		[Fact]
		public async Task HerdSentWithItsCountryIsSavedAndFoundById()
		{
			using var db = TestDb.Create();
			await CheptelAsync(db);
			var service = new CheptelService(db, Log);
			var cheptel = new CheptelDto { Id = Guid.NewGuid().ToString(), Numero = "22654321", PaysId = FR, Pays = new PaysDto { Id = FR, Code = "FR", Libelle = "France" }, DateMaj = DateTime.Now };

			await service.SaveRangeWithUtilisateurAsync(new List<CheptelDto> { cheptel }, Login);
			// Without this, GetAsync could return the tracked entity built from the DTO instead of
			// what was actually written with its country.
			db.ChangeTracker.Clear();

			var trouve = await service.GetAsync(cheptel.Id);
			Assert.Equal(("22654321", "FR"), (trouve.Numero, trouve.Pays.Code));
		}

		[Fact]
		public async Task AccountsAreCreatedWithTheirHerdAndUsersAreRead()
		{
			using var db = TestDb.Create();
			var service = new UtilisateurService(db, Log);
			// Both accounts carry the same herd number with the lowercase country code "fr", so
			// the second account must reuse the herd made by the first.
			CompteModel Compte(string login) => new CompteModel { Login = login, Cheptels = new List<CheptelModel> { new CheptelModel { CodePays = "fr", Numero = "35123456" } } };

			await service.CreerCompteAsync(Compte(Login)); // cheptel nouveau
			await service.CreerCompteAsync(Compte("edel@telradex.fr")); // cheptel déjà là
			var edel = await service.GetAsync("edel@telradex.fr");
			await service.SaveInfosEdel(edel, "edel", "mdp", DateTime.Now);

			// Single fails if the second account created a duplicate herd, and the next assertion
			// requires both users to be linked to that one herd.
			var cheptel = db.Cheptels.Single();
			Assert.Equal(db.Utilisateurs.Select(o => o.Id).OrderBy(o => o), db.CheptelUtilisateurs.Where(o => o.CheptelId == cheptel.Id).Select(o => o.UtilisateurId).OrderBy(o => o));
			// The first user created is expected back, and only the account given Edel details by
			// SaveInfosEdel is listed as using it.
			Assert.Equal(Login, (await service.GetFirstAsync()).Login);
			Assert.Equal("edel@telradex.fr", Assert.Single(await service.GetAllWhoUseEdel()).Login);
		}

		[Fact]
		public async Task HerdWithNoOrganismOfItsOwnTakesItsDepartmentsOne()
		{
			using var db = TestDb.Create();
			// The link names department "35" and a different herd number, so the lookup below for
			// herd 35123456 can only match it through the department that the number starts with.
			db.RefLienOrganisme.Add(new Entity.RefLienOrganisme { CodePays = FR, NumeroDepartement = "35", NumeroCheptel = "35000001", CodeOrganisme = "C350", DateMaj = DateTime.Now });
			await db.SaveChangesAsync();

			Assert.Equal("C350", await new RefLienOrganismeService(db, Log).GetCodeOrganismeAsync("35123456", FR));
		}

		[Fact]
		public async Task CowsAreSavedWithPresencesAndCalvingsAndListedPerHerd()
		{
			using var db = TestDb.Create();
			var cheptelId = await CheptelAsync(db);
			var service = new AnimalService(db, Log);
			// Both cows differ only by official number and exit date. The first is still present
			// and the second left yesterday.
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
				// The child rows take the cow's identifier after creation, because the initializer
				// cannot refer to the Id it is assigning.
				vache.Presences[0].AnimalId = vache.Id;
				vache.HistoriqueVelages[0].AnimalId = vache.Id;
			}

			await service.SaveRangeAsync(new List<AnimalDto> { presente, sortie });
			await service.SaveRangeAsync(new List<AnimalDto> { presente }); // synchronisation suivante : la vache revient du serveur
			db.ChangeTracker.Clear();

			// Only the cow with no exit date is expected, so the herd list is based on current
			// presence.
			var vaches = await service.GetAllForCheptelAsync(cheptelId);
			var listee = Assert.Single(vaches);
			Assert.Equal(("FR3512345678", "FR"), (listee.NumeroOfficiel, listee.Pays.Code));
			Assert.Equal(new DateTime(2024, 3, 1), Assert.Single(listee.HistoriqueVelages).DateVelage);
			Assert.Single(db.Presences.Where(o => o.AnimalId == presente.Id));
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

			// The media has not been sent yet, so the note travels with the full media and its
			// identifier is not yet listed as modified.
			await service.UpdateMediaNoteAsync(media.Id, "chaleurs"); // pas encore envoyé : il part avec sa note
			Assert.Equal("chaleurs", Assert.Single(await service.GetMediasAEnvoyerAsync(true)).Note);
			Assert.Empty(await service.GetAllIdModifiedAsync(Login));
			await service.SetEnvoyeAsync(media.Id);
			// Once sent, a note change lists the identifier as modified and keeps the media out of
			// the files to send.
			await service.UpdateMediaNoteAsync(media.Id, "chaleurs 2"); // déjà envoyé : la note suit seule
			Assert.Equal(new[] { media.Id }, await service.GetAllIdModifiedAsync(Login));
			Assert.Empty(await service.GetMediasAEnvoyerAsync(true));

			// A logical delete keeps the row: the identifier is reported as deleted while the
			// media leaves the user's list and the cow's count.
			await service.DeleteAsync(media.Id, logical: true, modified: false);
			db.ChangeTracker.Clear();

			Assert.Equal(new[] { media.Id }, await service.GetAllIdDeletedAsync(Login));
			Assert.Empty(await service.GetAllAsync(Login));
			Assert.Equal(0, service.GetNbMedias(db.Animaux.Single().Id)); // l'historique de la vache ne compte plus le média supprimé
		}
	}
}
