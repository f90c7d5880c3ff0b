/*
 * Feeds headerless, semicolon-separated text to the import methods of the bull, favourite, race
 * and application services on a fresh test database, then reads back what was stored. Taureaux
 * always supplies the same three bull rows with a blank line after the first, and a test may
 * append a faulty row to them. Favourite imports first need those bulls and a herd from
 * CheptelAsync. The failure tests expect an import that throws to keep none of its rows, including
 * the valid rows before the bad one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelraDex.Common.Exceptions;
using TelraDex.Service.RefApplication;
using TelraDex.Service.RefRace;
using TelraDex.Service.Taureau;
using TelraDex.Service.TaureauCheptel;
using Xunit;
using static TelraDex.Tests.ServiceTests;

namespace TelraDex.Tests
{
	/// <summary>
	/// Les fichiers CSV que la synchronisation télécharge (sans en-tête, séparateur « ; », une ligne par enregistrement).
	/// </summary>
	public class CsvImportTests
	{
		/// <summary>
		/// Fixed Ids let the favourite rows refer to the bulls imported by Taureaux.
		/// </summary>
		private const string Rouge = "7c5e9a40-1d2b-4c3e-8f60-0a1b2c3d4e01";
		private const string Blanc = "7c5e9a40-1d2b-4c3e-8f60-0a1b2c3d4e02";

		private static string Lignes(params string[] lignes) => string.Join(Environment.NewLine, lignes);

		/// <summary>/taureaux : Id;DateMaj;Nom;NumeroOfficiel;NumeroTravail;PaysId;PaysUtilisationId;Race;Local</summary>
		private static string Taureaux(params string[] lignesEnPlus) => Lignes(new[]
		{
			$"{Rouge};2024-05-01 10:20:30;ROUGE;FR1234567890;4567;{FR};{FR};66;0",
			"",
			$"{Blanc};2024-05-02 08:00:00;BLANC;FR2234567890;1111;{FR};{FR};66;1",
			$"{Guid.NewGuid()};2024-05-03 08:00:00;BLANC BIS;FR2234567890;1111;{FR};{FR};66;1",
		}.Concat(lignesEnPlus).ToArray());

		[Fact]
		public async Task BullsAreImported()
		{
			using var db = TestDb.Create();
			var service = new TaureauService(db, Log);
			var avancement = new List<(int, int)>();

			await service.ImportSqlCsv(Taureaux(), (i, total) => avancement.Add((i, total)));

			// Four lines give a total of 2: the test expects both the blank line and the BLANC BIS
			// row to be left out of the count and of the table. BLANC BIS repeats BLANC's official
			// number under a new Id.
			Assert.Equal(new[] { (1, 2), (2, 2) }, avancement);
			Assert.Equal(2, await service.CountTaureauxAsync());
			var blanc = await service.GetTaureauByCodePaysAndNumeroAsync("FR", "FR2234567890");
			// The lookup by official number returns BLANC's own Id and values, so the later
			// duplicate did not replace it; a Local column of 1 reads as true.
			Assert.Equal((Blanc, "BLANC", "1111", "66", true), (blanc.Id, blanc.Nom, blanc.NumeroTravail, blanc.Race, blanc.Local));
			Assert.Equal(new DateTime(2024, 5, 2, 8, 0, 0), blanc.DateMaj);
			Assert.False((await service.GetTaureauByCodePaysAndNumeroAsync("FR", "FR1234567890")).Local);
		}

		[Fact]
		public async Task BullWithAnEmptyLocalColumnIsNotLocal()
		{
			using var db = TestDb.Create();
			var service = new TaureauService(db, Log);

			await service.ImportSqlCsv(Lignes($"{Rouge};2024-05-01 10:20:30;ROUGE;FR1234567890;4567;{FR};{FR};66;"), (i, total) => { });

			Assert.Equal(1, await service.CountTaureauxAsync());
			Assert.Empty(await service.GetAllTaureauxLocaux()); // il ne repart pas au serveur comme taureau créé sur le téléphone
		}

		[Fact]
		public async Task FavouriteBullsAreImported()
		{
			using var db = TestDb.Create();
			var cheptelId = await CheptelAsync(db);
			await new TaureauService(db, Log).ImportSqlCsv(Taureaux(), (i, total) => { });
			var service = new TaureauCheptelService(db, Log);

			// Favourite rows are IdTaureau;IdCheptel;DateMaj;IsFavori with 1 or 0 for the flag;
			// the import returns one object per row, in file order.
			var recus = await service.ImportSqlCsv(Lignes($"{Rouge};{cheptelId};2024-05-01 10:20:30;1", $"{Blanc};{cheptelId};2024-05-01 10:20:30;0"), (i, total) => { });

			Assert.Equal(new[] { (Rouge, true), (Blanc, false) }, recus.Select(o => (o.IdTaureau, o.IsFavori)));
			// GetTaureauxFavToShow keeps only the row flagged 1, while GetTaureauxFav returns both
			// stored rows.
			Assert.Equal("ROUGE", Assert.Single(await service.GetTaureauxFavToShow(cheptelId)).Taureau.Nom);
			Assert.Equal(2, (await service.GetTaureauxFav(cheptelId)).Count);
		}

		[Fact]
		public async Task RacesAreImported()
		{
			using var db = TestDb.Create();
			var service = new RefRaceService(db, Log);

			// /races : IdRace;DateMaj;Libelle;LibelleCourt
			await service.ImportSqlCsv(Lignes("66;2024-05-01 10:20:30;PRIM'HOLSTEIN;PH", "56;2024-05-01 10:20:30;MONTBELIARDE;"), (i, total) => { });

			// Each race is shown as Id - label. 66 uses its short label PH, while 56, whose short
			// label is empty, shows its long label.
			Assert.Equal(new[] { "56 - MONTBELIARDE", "66 - PH" }, (await service.GetRaces()).OrderBy(o => o));
		}

		[Fact]
		public async Task RowThatDoesNotParseStopsTheImport()
		{
			using var db = TestDb.Create();
			var service = new TaureauService(db, Log);

			// The appended fourth row has a date that does not parse; the three valid rows before
			// it are not kept either.
			await Assert.ThrowsAnyAsync<Exception>(() => service.ImportSqlCsv(Taureaux($"{Guid.NewGuid()};pas une date;NOIR;FR3234567890;2222;{FR};{FR};66;0"), (i, total) => { }));

			Assert.Equal(0, await service.CountTaureauxAsync());
		}

		[Fact]
		public async Task RaceOrParameterRowThatDoesNotParseStopsTheImportAsADataError()
		{
			using var db = TestDb.Create();
			var service = new RefRaceService(db, Log);

			// A race row with a bad date and an application row with only two of its four columns
			// must both fail as MetierException, not as some other exception.
			await Assert.ThrowsAsync<MetierException>(() => service.ImportSqlCsv(Lignes("66;2024-05-01 10:20:30;PRIM'HOLSTEIN;PH", "56;pas une date;MONTBELIARDE;MO"), (i, total) => { }));
			// /Application : Id;Code;Valeur;DateMaj
			Assert.Throws<MetierException>(() => new RefApplicationService(db, Log).ImportCsvIntoPreferences(Lignes($"{Guid.NewGuid()};FRAMERATE;15;2024-05-01 10:20:30", $"{Guid.NewGuid()};FRAMERATE")));

			Assert.Empty(await service.GetRaces());
		}

		[Fact]
		public async Task RowThatCannotBeSavedFailsTheImport()
		{
			using var db = TestDb.Create();
			var cheptelId = await CheptelAsync(db);
			var taureaux = new TaureauService(db, Log);

			// un pays que le téléphone ne connaît pas, puis le favori d'un taureau absent du téléphone : rien n'est gardé, l'étape échoue
			await Assert.ThrowsAnyAsync<Exception>(() => taureaux.ImportSqlCsv(Taureaux($"{Guid.NewGuid()};2024-05-04 08:00:00;NOIR;FR3234567890;2222;{Guid.NewGuid()};{FR};66;0"), (i, total) => { }));
			// No bulls were imported in this test, so this favourite refers to a bull absent from
			// the table.
			await Assert.ThrowsAnyAsync<Exception>(() => new TaureauCheptelService(db, Log).ImportSqlCsv(Lignes($"{Rouge};{cheptelId};2024-05-01 10:20:30;1"), (i, total) => { }));

			Assert.Equal(0, await taureaux.CountTaureauxAsync());
			Assert.Empty(db.TaureauxCheptelComplement);
		}

		[Fact]
		public async Task FavouriteOlderThanLocalCopyIsSkipped()
		{
			using var db = TestDb.Create();
			var cheptelId = await CheptelAsync(db);
			await new TaureauService(db, Log).ImportSqlCsv(Taureaux(), (i, total) => { });
			var service = new TaureauCheptelService(db, Log);
			// The local favourite is written now, so its DateMaj is later than the 2020 rows
			// imported next.
			await service.CreateTaureauFavoris(Rouge, cheptelId);

			await service.ImportSqlCsv(Lignes($"{Rouge};{cheptelId};2020-01-01 00:00:00;0", $"{Blanc};{cheptelId};2020-01-01 00:00:00;1"), (i, total) => { });

			// ROUGE stays a favourite because the older row that says 0 is skipped, while BLANC,
			// which has no local copy, becomes one from its row.
			Assert.Equal(new[] { "BLANC", "ROUGE" }, (await service.GetTaureauxFavToShow(cheptelId)).Select(o => o.Taureau.Nom).OrderBy(o => o));
		}
	}
}
