/*
 * Checks the schema upgrade that runs when TestDb.Create reopens an existing database folder. Each
 * test builds a current database, takes it back by raw SQL to an older version by dropping what
 * later scripts add and lowering the stored version number. It then reopens the same folder and
 * expects version 19 with its data intact. The last test expects a second run to change nothing.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using TelraDex.Db;
using TelraDex.Db.Migrations;
using TelraDex.Entity;
using Xunit;

namespace TelraDex.Tests
{
	public class MigrationTests
	{
		[Fact]
		public void OlderDatabaseRunsLaterScriptsInOrderAndStoresHighest()
		{
			var folder = TestDb.NewFolder();
			using (var db = TestDb.Create(folder))
			{
				// Base telle qu'en version 16 : colonnes ajoutées par 17 et 18 absentes, état ajouté par 19 absent.
				db.Database.ExecuteSqlRaw("ALTER TABLE Utilisateurs DROP COLUMN admin; ALTER TABLE Utilisateurs DROP COLUMN DateSuppression;");
				db.Database.ExecuteSqlRaw("DELETE FROM RefEtatNotifs WHERE Code = 'EN_Externe'; UPDATE _DatabaseInfo SET Version = 16;");
			}

			// Taken before the reopen, so a DateMaj at or after this time shows that the
			// EN_Externe row was written by the upgrade.
			var avant = DateTime.Now;
			using (var db = TestDb.Create(folder))
			{
				Assert.Equal(19, db._DatabaseInfo.Single().Version);
				Assert.True(db.RefEtatNotifs.Single(o => o.Code == "EN_Externe").DateMaj >= avant); // daté de la mise à jour, pas de la création de la base
				// The query only runs if admin and DateSuppression exist again, and no user has
				// either set.
				Assert.Empty(db.Utilisateurs.Where(o => o.admin || o.DateSuppression != null).ToList());
			}
		}

		[Fact]
		public void FavouritesOfAVersion10DatabaseAreKept()
		{
			var folder = TestDb.NewFolder();
			using (var db = TestDb.Create(folder))
			{
				var cheptel = new Cheptel { Id = Guid.NewGuid().ToString(), Numero = "35123456", PaysId = ServiceTests.FR, DateMaj = DateTime.Now };
				var taureau = new Taureau { Id = Guid.NewGuid().ToString(), Nom = "ROUGE", NumeroOfficiel = "FR1234567890", PaysId = ServiceTests.FR, PaysUtilisationId = ServiceTests.FR, DateMaj = DateTime.Now };
				db.AddRange(cheptel, taureau, new TaureauCheptel { IdTaureau = taureau.Id, IdCheptel = cheptel.Id, IsFavori = true, DateMaj = DateTime.Now });
				db.SaveChanges();
				// Base telle qu'en version 10 : doses dans la table des favoris, colonnes ajoutées par 14, 15, 17 et 18 absentes
				db.Database.ExecuteSqlRaw("ALTER TABLE TaureauxCheptelComplement ADD NombreDoseTotal INTEGER NOT NULL DEFAULT 0; ALTER TABLE Cheptels DROP COLUMN DateDernierAppelEdel;");
				db.Database.ExecuteSqlRaw("ALTER TABLE Utilisateurs DROP COLUMN LoginEdel; ALTER TABLE Utilisateurs DROP COLUMN MdpEdel; ALTER TABLE Utilisateurs DROP COLUMN admin; ALTER TABLE Utilisateurs DROP COLUMN DateSuppression; UPDATE _DatabaseInfo SET Version = 10;");
			}

			using (var db = TestDb.Create(folder))
			{
				Assert.Equal(19, db._DatabaseInfo.Single().Version);
				Assert.True(Assert.Single(db.TaureauxCheptelComplement).IsFavori);
			}
		}

		[Fact]
		public void MigratingTwiceChangesNothing()
		{
			var folder = TestDb.NewFolder();
			TestDb.Create(folder).Dispose();

			using var db = TestDb.Create(folder);
			// Migrate runs on a database already at 19; the counts below show that no reference
			// rows were seeded twice.
			db.Migrate();

			Assert.Equal(19, db._DatabaseInfo.Single().Version);
			Assert.Equal(4, db.Langages.Count());
			Assert.Equal(27, db.Pays.Count());
			Assert.Equal(8, db.RefEtatNotifs.Count());
			Assert.Equal(3, db.RefSexages.Count());
			// The highest script version known to MigrationHelper matches the stored one.
			Assert.Equal(19, MigrationHelper.MigrationVersion());
		}
	}
}
