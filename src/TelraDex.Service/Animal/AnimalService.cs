/*
 * Holds the animal operations over the TelraDexContext `db` and the `Log` inherited from
 * BaseService. Single-animal add, delete and read methods work through EF Core change tracking and
 * the Animal, Presence and HistoriqueVelages mappers, and SaveRangeAsync replaces each animal's
 * child rows in one save. ImportAnimauxInventaire first creates any cheptels named in the text but
 * not yet stored. It then parses the same fixed-width text twice, once for animal records and once
 * for movement records. Last, it writes animals, calving history, parent names and presences with
 * raw parameterized SQL inside one database transaction.
 */
using TelraDex.Common.Exceptions;
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Resources;
using TelraDex.Service.HistoriqueVelages;
using TelraDex.Service.Presence;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using TinyCsvParser;
using TinyCsvParser.Mapping;
using TinyCsvParser.Tokenizer;

namespace TelraDex.Service.Animal
{
    /// <summary>
    /// Every method shares the one injected context, so entities staged by one call stay tracked
    /// for the next call unless they are saved or detached.
    /// </summary>
    public class AnimalService : BaseService, IAnimalService
    {
        #region constructors

        public AnimalService(TelraDexContext db, ILoggerProvider logProvider) : base(db, typeof(AnimalService), logProvider)
        {

        }

        #endregion

        #region IAnimalService interface

        /// <summary>
        /// Adds a new animal together with its first presence in cheptelId, starting at dateEntree,
        /// and returns the saved animal as a DTO.
        /// </summary>
        public async Task<AnimalDto> AddAsync(AnimalDto animal, string cheptelId, DateTime dateEntree)
        {
            #region control
            // The pair of PaysId and NumeroOfficiel must be unique, so an existing match stops the
            // add before anything is staged.
            if (await db.Animaux.AnyAsync(o => o.NumeroOfficiel == animal.NumeroOfficiel && o.PaysId == animal.PaysId))
            {
                throw new MetierException(AppResources.NumeroAnimalDejaAttribue);
            }
            #endregion
            // DateMaj is set to the local time, which GetAllAsync later compares with the caller's
            // dateMaj.
            animal.DateMaj = DateTime.Now;
            var animalDb = AnimalServiceMapper.ToAnimalEntity(animal);
            // Declared outside the try so the general catch can detach the presence if it was
            // already staged.
            Entity.Presence presenceDb = null;
            try
            {
                db.Animaux.Add(animalDb);
                // The presence takes animalDb.Id as it stands right after Add, and both rows are
                // written by the same SaveChangesAsync.
                presenceDb = new Entity.Presence
                {
                    AnimalId = animalDb.Id,
                    CheptelId = cheptelId,
                    DateEntree = dateEntree
                };
                db.Presences.Add(presenceDb);
                await db.SaveChangesAsync();
                return AnimalServiceMapper.ToAnimalDto(animalDb, new[] { typeof(AnimalDto), typeof(CheptelDto) });
            }
            catch (DbUpdateException ex)
            {
                // Database errors are logged and rethrown with the provider's inner message added
                // to the localized SQL error text.
                Log.LogError(ex, "Erreur SQL");
                throw new MetierException($"{AppResources.ErreurSQL} : {ex.InnerException?.Message}", ex);
            }
            catch (Exception ex)
            {
                // Detaching both entities means a later SaveChangesAsync on this shared context
                // does not try to write them again.
                db.Entry(animalDb).State = EntityState.Detached;
                if (presenceDb != null) db.Entry(presenceDb).State = EntityState.Detached;
                throw new MetierException(AppResources.ErreurSauvegarde, ex);
            }
        }

        /// <summary>
        /// Stages removal of every presence, calving history row and animal, then applies all of
        /// them in a single SaveChangesAsync.
        /// </summary>
        public async Task DeleteAllAsync()
        {
            // Each Any() check avoids passing an empty query to RemoveRange. RemoveRange
            // enumerates the set, so every row is loaded and tracked before it is deleted.
            if (db.Presences.Any())
            {
                db.RemoveRange(db.Presences);
            }
            if (db.HistoriqueVelages.Any())
            {
                db.RemoveRange(db.HistoriqueVelages);
            }
            if (db.Animaux.Any())
            {
                db.RemoveRange(db.Animaux);
            }
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Deletes one animal by primary key and raises MetierException when no animal has that
        /// key.
        /// </summary>
        public async Task DeleteAsync(string animalId)
        {
            var animalDb = await db.Animaux.FindAsync(animalId);
            if (animalDb == null)
            {
                throw new MetierException(AppResources.AnimalInexistant);
            }
            db.Animaux.Remove(animalDb);
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Returns the animals present in any cheptel linked to login whose DateMaj is at or after
        /// dateMaj. Each animal's presences and calving history are trimmed to those cheptels.
        /// </summary>
        public async Task<List<AnimalDto>> GetAllAsync(string login, DateTime? dateMaj)
        {
            // One isVersionLight flag is fetched per matching user row. If any flag is true, an
            // empty list is returned. An unknown login gives no flags, so the method goes on and
            // finds no cheptels.
            var user = await (from o in db.Utilisateurs
                              where o.Login == login
                              select o.isVersionLight).ToListAsync();
            if (user.Any(o => o))
                return new List<AnimalDto>();

            // A null dateMaj becomes 1950-01-01, which works as "no lower bound". For example, a
            // caller with no previous sync gets every animal whose DateMaj is on or after that
            // date.
            var date = dateMaj.HasValue ? dateMaj.Value : new DateTime(1950, 1, 1);
            var userCheptelIds = await (from o in db.CheptelUtilisateurs
                                        where o.Utilisateur.Login == login
                                        select o.CheptelId).ToListAsync();
            // An animal is kept when at least one of its presences is in a cheptel of the user,
            // wherever its other presences are.
            var queryPresences = from o in db.Animaux
                                 where o.Presences.Any(p => userCheptelIds.Contains(p.CheptelId))
                                 select o;
            // These types are passed to the mapper on every conversion in this query.
            var excludedTypes = new[] { typeof(AnimalDto), typeof(CheptelDto), typeof(PaysDto) };
            // Presences and HistoriqueVelages are loaded so that the mapper can copy them and the
            // loop below can filter them.
            var sql = from o in queryPresences
                      .Include(o => o.Presences)
                      .Include(o => o.HistoriqueVelages)
                      where o.DateMaj >= date
                      select AnimalServiceMapper.ToAnimalDto(o, excludedTypes);

            var animaux = await sql.ToListAsync();
            // Keeps the first DTO per Id so that each animal is returned once.
            animaux = (from o in animaux
                       group o by o.Id into gr
                       select gr.First())
                        .ToList();
            foreach (var a in animaux)
            {
                // The included collections hold every cheptel's rows, so rows from cheptels
                // outside the user's list are dropped here, after loading.
                a.Presences = a.Presences.Where(o => userCheptelIds.Contains(o.CheptelId)).ToList();
                a.HistoriqueVelages = a.HistoriqueVelages.Where(o => userCheptelIds.Contains(o.CheptelId)).ToList();
            }
            return animaux;
        }

        /// <summary>
        /// Returns the animals whose presence in cheptelId covers the current moment. The entry
        /// must be at or before now, and the exit must be null or at or after now.
        /// </summary>
        public async Task<List<AnimalDto>> GetAllForCheptelAsync(string cheptelId)
        {
            var dateDuJour = DateTime.Now;
            var queryPresences = from o in db.Presences
                                 where o.CheptelId == cheptelId &&
                                        o.DateEntree <= dateDuJour &&
                                        (
                                            o.DateSortie == null ||
                                            o.DateSortie >= dateDuJour
                                        )
                                 select o.Animal;
            // The presence subquery is used as a Contains filter, so an animal with several
            // overlapping presences in the cheptel still appears once.
            var animaux = await db.Animaux.Where(o => queryPresences.Contains(o))
                .Include(o => o.HistoriqueVelages)
                .Include(o => o.Pays)
                .ToListAsync();
            // An empty result returns null rather than an empty list, so callers must check for
            // null.
            if (animaux == null || !animaux.Any())
            {
                return null;
            }
            return animaux
                .Select(a => AnimalServiceMapper.ToAnimalDto(a, new[] { typeof(AnimalDto), typeof(CheptelDto) }))
                .ToList();
        }

        /// <summary>
        /// Finds an animal by country code and official number, joining Pays to compare the code.
        /// It returns null when no animal matches.
        /// </summary>
        public async Task<AnimalDto> GetAsync(string codePays, string numeroOfficiel)
        {
            var animal = await db.Animaux.Include(o => o.Pays)
                .FirstOrDefaultAsync(o => o.Pays.Code == codePays && o.NumeroOfficiel == numeroOfficiel);
            return animal == null ? null : AnimalServiceMapper.ToAnimalDto(animal, new[] { typeof(AnimalDto), typeof(CheptelDto) });
        }

        /// <summary>
        /// Imports a fixed-width inventory text. dateTraitement is captured once and reused as the
        /// timestamp for every row written in this run.
        /// </summary>
        public async Task ImportAnimauxInventaire(string lines)
        {
            var dateTraitement = DateTime.Now;
            #region INIT

            // France
            var paysDictionary = await db.Pays.ToDictionaryAsync(k => k.Code, v => v.Id);
            // The indexer throws KeyNotFoundException if no Pays row has code "FR". If that
            // country has no cheptel at all, the import returns without writing anything.
            var paysUtilisationId = paysDictionary["FR"];
            if (!await db.Cheptels.AnyAsync(c => c.PaysId == paysUtilisationId))
            {
                return;
            }

            // Cheptels
            var cheptels = await db.Cheptels.Where(c => c.PaysId == paysUtilisationId).ToDictionaryAsync(k => k.Numero, v => v.Id);

            // Inventaire
            await creerCheptelsManquants(cheptels, paysUtilisationId, lines, dateTraitement);

            // Each ColumnDefinition gives the start and end positions of one field in a record.
            // The first five fields sit at the same positions in both layouts, so CodeVSE and
            // TypeVSE can be tested on any line.
            var fieldsDefinitionInventaire = new[]
            {
                new FixedLengthTokenizer.ColumnDefinition(18, 21),    // Code VSE
                new FixedLengthTokenizer.ColumnDefinition(21, 25),    // Type VSE
                new FixedLengthTokenizer.ColumnDefinition(26, 34),    // Numero de cheptel
                new FixedLengthTokenizer.ColumnDefinition(62, 64),    // Code Pays Animal
                new FixedLengthTokenizer.ColumnDefinition(64, 76),    // Numero Officiel Animal
                new FixedLengthTokenizer.ColumnDefinition(78, 79),    // Sexe
                new FixedLengthTokenizer.ColumnDefinition(79, 81),    // Espèce
                new FixedLengthTokenizer.ColumnDefinition(81, 89),    // Date de naissance
                new FixedLengthTokenizer.ColumnDefinition(89, 93),    // Code Race
                new FixedLengthTokenizer.ColumnDefinition(93, 103),   // Nom de l'animal
                new FixedLengthTokenizer.ColumnDefinition(104, 106),  // Code Pays Mère
                new FixedLengthTokenizer.ColumnDefinition(106, 118),  // Numero officiel Mère
                new FixedLengthTokenizer.ColumnDefinition(120, 122),  // Code Pays Père
                new FixedLengthTokenizer.ColumnDefinition(122, 134)   // Numero Officiel Père
            };

            var fieldsDefinitionMouvements = new[]
            {
                new FixedLengthTokenizer.ColumnDefinition(18, 21),    // Code VSE
                new FixedLengthTokenizer.ColumnDefinition(21, 25),    // Type VSE
                new FixedLengthTokenizer.ColumnDefinition(26, 34),    // Numero de cheptel
                new FixedLengthTokenizer.ColumnDefinition(62, 64),    // Code Pays Animal
                new FixedLengthTokenizer.ColumnDefinition(64, 76),    // Numero Officiel Animal
                new FixedLengthTokenizer.ColumnDefinition(78, 80),    // Motif
                new FixedLengthTokenizer.ColumnDefinition(80, 92),    // Complément motif
                new FixedLengthTokenizer.ColumnDefinition(161, 169),  // Date d'entrée élevage
                new FixedLengthTokenizer.ColumnDefinition(169, 177)   // Date de sortie élevage
            };

            var tokenizerInventaire = new FixedLengthTokenizer(fieldsDefinitionInventaire, false);
            var tokenizerMouvements = new FixedLengthTokenizer(fieldsDefinitionMouvements, false);

            // The first argument false means no header line is skipped, so every line of the text
            // is tokenized.
            var csvParserOptionsInventaire = new CsvParserOptions(false, tokenizerInventaire);
            var csvParserOptionsMouvements = new CsvParserOptions(false, tokenizerMouvements);

            var mapperAnimauxInventaire = new CsvAnimalInventaireMapping(paysDictionary, cheptels);
            var mapperPresencesInventaire = new CsvPresenceInventaireMapping(paysDictionary, cheptels);

            var csvParserAnimauxInventaire = new CsvParser<AnimalInventaire>(csvParserOptionsInventaire, mapperAnimauxInventaire);
            var csvParserPresencesInventaire = new CsvParser<PresenceInventaire>(csvParserOptionsMouvements, mapperPresencesInventaire);

            // Records are split on Environment.NewLine, so the text must use the line separator of
            // the platform the service runs on.
            var readerOptions = new CsvReaderOptions(new[] { Environment.NewLine });

            // The whole text is parsed once per layout. Invalid rows are dropped, and each layout
            // keeps only its own CodeVSE ("IDEN" for animals, "MOUV" for movements).
            var resultAnimaux = csvParserAnimauxInventaire.ReadFromString(readerOptions, lines).Where(o => o.IsValid && o.Result.CodeVSE == "IDEN").ToList();
            var resultPresence = csvParserPresencesInventaire.ReadFromString(readerOptions, lines).Where(o => o.IsValid && o.Result.CodeVSE == "MOUV").ToList();

            // Animal rows with TypeVSE "INV", a resolved cheptel and Sexe "2" are queued for
            // deletion.
            var animauxSuppr = resultAnimaux
                .Where(o => o.Result.TypeVSE == "INV" && !string.IsNullOrWhiteSpace(o.Result.CheptelId) && o.Result.Sexe == "2")
                .Select(o => o.Result.GetEntity(dateTraitement)).ToList();

            // Rows of other types that meet the same cheptel and Sexe conditions are queued for
            // insert or update, unless the same animal is also queued for deletion. For example,
            // an animal listed both as "INV" and as another type is only deleted.
            var animauxMaj = resultAnimaux
                .Where(o => o.Result.TypeVSE != "INV" && !string.IsNullOrWhiteSpace(o.Result.CheptelId) && o.Result.Sexe == "2" &&
                        !animauxSuppr.Any(s => s.PaysId == o.Result.PaysId && s.NumeroOfficiel == o.Result.NumeroOfficiel)
                )
                .Select(o => o.Result.GetEntity(dateTraitement)).ToList();
            #endregion
            // Change detection is switched off while raw SQL runs. It is switched back on after
            // commit and in the catch, so it is restored on both exits.
            db.ChangeTracker.AutoDetectChangesEnabled = false;
            using (var transaction = db.Database.BeginTransaction())
            {
                try
                {
                    var dbTran = transaction.GetDbTransaction();
                    using (var command = db.Database.GetDbConnection().CreateCommand())
                    {
                        // Binds the raw command to the EF-started transaction so that every
                        // statement below commits or rolls back with it.
                        command.Transaction = dbTran;
                        #region animaux maj
                        // If there are no animals to write and none to delete, the parent-name
                        // updates below are skipped as well.
                        if (animauxMaj.Count() > 0 || animauxSuppr.Count() > 0)
                        {
                            #region animaux insert / update
                            // Each row gets a fresh Guid as Id. When the row collides with an
                            // existing unique key, only the listed columns change, so the stored
                            // Id, CheptelId, PaysId and NumeroOfficiel are kept. NomMere is reset
                            // to null and filled again by the mother-name update.
                            var sqlInsert = @"INSERT INTO Animaux (Id,DateMaj,CheptelId,DateNaissance,Nom,NumeroOfficiel,NumeroTravail,PaysId,Race,CodePaysMere,NumeroOfficielMere,CodePaysPere,NumeroOfficielPere)
VALUES (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12)
ON DUPLICATE KEY UPDATE DateMaj = @p1, DateNaissance=@p3, Nom = @p4, NumeroTravail = @p6, Race = @p8, CodePaysMere = @p9, NumeroOfficielMere = @p10, NomMere = null, CodePaysPere = @p11, NumeroOfficielPere = @p12";
                            foreach (var animal in animauxMaj)
                            {
                                // The one command is reused for every statement, so CommandText is
                                // set again before each call. definirParametres clears the
                                // previous parameters.
                                command.CommandText = sqlInsert;
                                definirParametres(
                                    command,
                                    Guid.NewGuid().ToString(),
                                    animal.DateMaj.ToString("yyyy-MM-dd HH:mm:ss"),
                                    animal.CheptelId,
                                    animal.DateNaissance?.ToString("yyyy-MM-dd HH:mm:ss"),
                                    animal.Nom,
                                    animal.NumeroOfficiel,
                                    animal.NumeroTravail,
                                    animal.PaysId,
                                    animal.Race,
                                    animal.CodePaysMere,
                                    animal.NumeroOfficielMere,
                                    animal.CodePaysPere,
                                    animal.NumeroOfficielPere
                                );
                                await command.ExecuteNonQueryAsync();
                                if (!string.IsNullOrWhiteSpace(animal.NumeroOfficielMere))
                                {
                                    #region Ajout old velage
                                    // Adds a calving history row for the mother, found by country
                                    // code and official number. The calf's birth date becomes
                                    // DateVelage and the calf's cheptel becomes CheptelId. If no
                                    // such mother exists, the SELECT returns no row and nothing is
                                    // inserted. Rows that collide are skipped by INSERT IGNORE.
                                    var sqlVelage = @"INSERT IGNORE INTO HistoriqueVelages(Id,DateMaj,AnimalId,CheptelId,DateVelage)
SELECT @p0, @p1, Animaux.Id, @p2, @p3
FROM Animaux
WHERE Animaux.PaysId = (select id from Pays where Pays.Code=@p4)
	AND Animaux.NumeroOfficiel = @p5";
                                    command.CommandText = sqlVelage;
                                    definirParametres(command,
                                        Guid.NewGuid().ToString(),
                                        dateTraitement.ToString("yyyy-MM-dd HH:mm:ss"),
                                        animal.CheptelId,
                                        animal.DateNaissance?.ToString("yyyy-MM-dd HH:mm:ss"),
                                        animal.CodePaysMere,
                                        animal.NumeroOfficielMere);
                                    await command.ExecuteNonQueryAsync();
                                    #endregion
                                }
                            }
                            #endregion
                            #region update NomMere
                            // Copies each mother's Nom into NomMere, joining on the mother's
                            // official number and country code. Only rows whose DateMaj equals
                            // dateTraitement to the second are touched.
                            var sqlUpdateMere = @"UPDATE Animaux
INNER JOIN (
    SELECT mere.NumeroOfficiel, mere.Nom, Pays.Code
    FROM Animaux mere
    INNER JOIN Pays ON Pays.Id = mere.PaysId
) nommer on nommer.NumeroOfficiel = Animaux.NumeroOfficielMere
  AND nommer.Code = Animaux.CodePaysMere
SET Animaux.NomMere = nommer.Nom
WHERE Animaux.DateMaj = @p0
    AND Animaux.NumeroOfficielMere IS NOT NULL";
                            command.CommandText = sqlUpdateMere;
                            definirParametres(command, dateTraitement.ToString("yyyy-MM-dd HH:mm:ss"));
                            await command.ExecuteNonQueryAsync();
                            #endregion
                            #region update NomPere
                            // Does the same for NomPere, but looks the father up in the Taureaux
                            // table rather than in Animaux.
                            var sqlUpdatePere = @"UPDATE Animaux
INNER JOIN (
    SELECT Taureaux.NumeroOfficiel, Taureaux.Nom, Pays.Code
    FROM Taureaux
    INNER JOIN Pays ON Pays.Id = Taureaux.PaysId
) nomper on nomper.NumeroOfficiel = Animaux.NumeroOfficielPere
  AND nomper.Code = Animaux.CodePaysPere
SET Animaux.NomPere = nomper.Nom
WHERE Animaux.DateMaj = @p0
    AND Animaux.NumeroOfficielPere IS NOT NULL";
                            command.CommandText = sqlUpdatePere;
                            definirParametres(command, dateTraitement.ToString("yyyy-MM-dd HH:mm:ss"));
                            await command.ExecuteNonQueryAsync();
                            #endregion
                            #region suppression des animaux femelles
                            // Deletions run after the inserts and name updates. They match only on
                            // country and official number.
                            var sqlDelete = "DELETE FROM Animaux WHERE PaysId = @p0 AND NumeroOfficiel = @p1";
                            foreach (var animal in animauxSuppr)
                            {
                                command.CommandText = sqlDelete;
                                definirParametres(
                                    command,
                                    animal.PaysId,
                                    animal.NumeroOfficiel
                                );
                                await command.ExecuteNonQueryAsync();
                            }
                            #endregion
                        }
                        #endregion
                        #region presences maj

                        //Presences à supprimer
                        var presencesSuppr = await Task.WhenAll(resultPresence.Where(o => o.Result.TypeVSE == "INV" && !string.IsNullOrWhiteSpace(o.Result.CheptelId))
                            .Select(async o => await o.Result.GetEntityAsync(db, animauxMaj)).ToArray());

                        //Presences à maitre à jour / inserer
                        var presences = await Task.WhenAll(
                            resultPresence
                                .Where(o => o.Result.TypeVSE != "INV" && !string.IsNullOrWhiteSpace(o.Result.CheptelId) &&
                                    !animauxSuppr.Any(s => s.PaysId == o.Result.PaysId && s.NumeroOfficiel == o.Result.NumeroOfficiel) &&
                                    !presencesSuppr.Any(s => s != null && s.Animal.PaysId == o.Result.PaysId && s.Animal.NumeroOfficiel == o.Result.NumeroOfficiel && s.CheptelId == o.Result.CheptelId && s.DateEntree == o.Result.DateEntree)
                            ).Select(async o => await o.Result.GetEntityAsync(db, animauxMaj)).ToArray());

                        if (presences.Count() > 0 || presencesSuppr.Count() > 0)
                        {
                            #region presences insert / update
                            // The animal Id comes from a lookup by PaysId and official number, so
                            // a presence whose animal is not in Animaux inserts nothing. When a
                            // presence collides with an existing key, only its dates are replaced.
                            var sqlPresence = @"INSERT INTO Presences(AnimalId,CheptelId,DateEntree,DateSortie)
SELECT Animaux.Id, @p0, @p1, @p2
FROM Animaux
WHERE Animaux.PaysId = @p3
	AND Animaux.NumeroOfficiel = @p4
ON DUPLICATE KEY UPDATE DateEntree = @p1, DateSortie = @p2";
                            foreach (var presence in presences)
                            {
                                if (presence != null)
                                {
                                    command.CommandText = sqlPresence;
                                    definirParametres(command,
                                        presence.CheptelId,
                                        presence.DateEntree.ToString("yyyy-MM-dd HH:mm:ss"),
                                        presence.DateSortie.HasValue ? presence.DateSortie?.ToString("yyyy-MM-dd HH:mm:ss") : null,
                                        presence.Animal.PaysId,
                                        presence.Animal.NumeroOfficiel);
                                    await command.ExecuteNonQueryAsync();
                                    #region Mise à jour de l'ancien chepteal s'il y a une entrée
                                    // An open presence, with no DateSortie, moves the animal to
                                    // this cheptel and stamps DateMaj. The CheptelId <> @p0
                                    // condition leaves animals already in that cheptel unchanged.
                                    if (!presence.DateSortie.HasValue)
                                    {
                                        var sqlUpdateCheptelId = @"UPDATE Animaux
SET CheptelId = @p0, DateMaj = @p1
WHERE NumeroOfficiel = @p2 AND PaysId = @p3 AND CheptelId <> @p0";
                                        command.CommandText = sqlUpdateCheptelId;
                                        definirParametres(command,
                                            presence.CheptelId,
                                            dateTraitement.ToString("yyyy-MM-dd HH:mm:ss"),
                                            presence.Animal.NumeroOfficiel,
                                            presence.Animal.PaysId);
                                        await command.ExecuteNonQueryAsync();
                                    }
                                    #endregion
                                }
                            }
                            #endregion
                            #region presences à supprimer
                            // Removes every presence of the animal in that cheptel, whatever its
                            // dates.
                            var sqlDeletePresence = @"DELETE FROM Presences WHERE AnimalId = @p0 AND CheptelId = @p1";
                            foreach (var presence in presencesSuppr)
                            {
                                if (presence != null)
                                {
                                    command.CommandText = sqlDeletePresence;
                                    definirParametres(command,
                                        presence.AnimalId,
                                        presence.CheptelId);
                                    await command.ExecuteNonQueryAsync();
                                }
                            }
                            #endregion
                        }
                        #endregion
                    }

                    // Commits only after all animal and presence statements succeed. Cheptels
                    // created earlier by creerCheptelsManquants are outside this transaction and
                    // stay even if it rolls back.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Any failure rolls back, logs, restores change detection and rethrows the
                    // original exception.
                    transaction.Rollback();
                    Log.LogError(ex, "ImportAnimauxInventaire()");
                    db.ChangeTracker.AutoDetectChangesEnabled = true;
                    throw;
                }
            }

            db.ChangeTracker.AutoDetectChangesEnabled = true;
        }

        /// <summary>
        /// Saves a batch of animal DTOs. For each animal, existing presences and calving history
        /// rows are replaced by the rows in the DTO, and everything is applied in one
        /// SaveChangesAsync.
        /// </summary>
        public async Task SaveRangeAsync(List<AnimalDto> animaux)
        {
            // Holds the animal most recently mapped, whose Id the general catch logs.
            Entity.Animal animalDb = null;
            try
            {
                #region delete
                // Removal of the existing child rows is staged first, for every animal, before any
                // new child entity is added.
                foreach (var animal in animaux)
                {
                    if (db.Presences.Any(o => o.AnimalId == animal.Id))
                    {
                        db.RemoveRange(db.Presences.Where(o => o.AnimalId == animal.Id));
                    }
                    if (db.HistoriqueVelages.Any(o => o.AnimalId == animal.Id))
                    {
                        db.RemoveRange(db.HistoriqueVelages.Where(o => o.AnimalId == animal.Id));
                    }
                }
                #endregion
                foreach (var animal in animaux)
                {
                    // Checks the database for the Id to decide between Add and Update.
                    var insert = !db.Animaux.Any(o => o.Id == animal.Id);
                    animalDb = AnimalServiceMapper.ToAnimalEntity(animal);
                    if (insert)
                    {
                        db.Add(animalDb);
                    }
                    else
                    {
                        // Called before Update so that the freshly mapped instance can be attached
                        // with the same key as any tracked entity.
                        db.DetachLocal(animalDb, animalDb.Id);
                        db.Update(animalDb);
                    }
                    #region SaveDtoCollection
                    // Child DTOs are always added as new entities. A null collection leaves that
                    // animal with no rows of that kind, because its old rows were already staged
                    // for removal.
                    if (animal.Presences != null)
                    {
                        foreach (var subDto in animal.Presences)
                        {
                            var subEntity = PresenceServiceMapper.ToPresenceEntity(subDto);
                            db.Add(subEntity);
                        }
                    }
                    if (animal.HistoriqueVelages != null)
                    {
                        foreach (var subDto in animal.HistoriqueVelages)
                        {
                            var subEntity = HistoriqueVelagesServiceMapper.ToHistoriqueVelageEntity(subDto);
                            db.Add(subEntity);
                        }
                    }
                    #endregion
                }
                // A single save writes all staged removals, inserts and updates.
                await db.SaveChangesAsync();
            }
            catch (DbUpdateException ex)
            {
                Log.LogError(ex, "Erreur SQL");
                throw new MetierException($"{AppResources.ErreurSQL} : {ex.InnerException?.Message}", ex);
            }
            catch (Exception ex)
            {
                // Failures other than database update errors are logged with the last mapped
                // animal Id and wrapped in MetierException.
                Log.LogError("ERREUR Vache " + animalDb?.Id);
                throw new MetierException(AppResources.ErreurSauvegarde, ex);
            }
        }

        #endregion


        #region private

        /// <summary>
        /// Inserts the cheptels named by "FICH" records that are not of type "INV" and not already
        /// in the dictionary. Each new Numero is added to the dictionary with its new Id.
        /// </summary>
        private async Task creerCheptelsManquants(Dictionary<string, string> cheptels, string paysUtilisationId, string lignes, DateTime dateTraitement)
        {
            var fieldsDefinitionCheptels = new[]
            {
                new FixedLengthTokenizer.ColumnDefinition(10, 18),    // Date VSE
                new FixedLengthTokenizer.ColumnDefinition(18, 21),    // Code VSE
                new FixedLengthTokenizer.ColumnDefinition(21, 25)     // Type VSE
            };

            var tokenizerCheptels = new FixedLengthTokenizer(fieldsDefinitionCheptels, false);
            var csvParserOptionsCheptels = new CsvParserOptions(false, tokenizerCheptels);
            var mapperCheptels = new CsvCheptelInventaireMapping(cheptels);
            var csvParser = new CsvParser<CheptelInventaire>(csvParserOptionsCheptels, mapperCheptels);

            var readerOptions = new CsvReaderOptions(new[] { Environment.NewLine });
            // The lines are parsed with a three-column layout. A row is kept when it is valid, has
            // a non-blank Numero and is absent from the dictionary.
            var cheptelsToAdd = csvParser.ReadFromString(readerOptions, lignes).Where(o => o.IsValid && o.Result.CodeVSE == "FICH")
                .ToList().Where(o => o.Result.TypeVSE != "INV" && !string.IsNullOrWhiteSpace(o.Result.Numero) && !cheptels.ContainsKey(o.Result.Numero))
                .Select(o => o.Result.GetEntity(dateTraitement)).ToList();

            // The connection is opened explicitly because the raw command needs an open
            // connection. No transaction is set, so each insert commits on its own.
            db.Database.OpenConnection();
            db.ChangeTracker.AutoDetectChangesEnabled = false;
            using (var command = db.Database.GetDbConnection().CreateCommand())
            {
                if (cheptelsToAdd.Count() > 0)
                {
                    var sqlInsert = @"INSERT INTO Cheptels (Id,DateMaj,Numero,PaysId,Consentement) VALUES (@p0,@p1,@p2,@p3,null)";
                    // Each insert is wrapped in its own try, so one failed cheptel is logged and
                    // the loop moves on to the next.
                    foreach (var cheptel in cheptelsToAdd)
                    {
                        try
                        {
                            var Id = Guid.NewGuid().ToString();
                            command.CommandText = sqlInsert;
                            definirParametres(command, Id, cheptel.DateMaj.ToString("yyyy-MM-dd HH:mm:ss"), cheptel.Numero, paysUtilisationId);
                            await command.ExecuteNonQueryAsync();
                            Log.LogInformation($"ImportAnimauxInventaire() : Le cheptel '{cheptel.Numero}' a été créé.");
                            // The dictionary entry is added only after the insert succeeds. A
                            // Numero repeated in the text makes this Add throw, and the catch
                            // below logs it.
                            cheptels.Add(cheptel.Numero, Id);
                        }
                        catch (Exception ex)
                        {
                            Log.LogError(ex, "ImportAnimauxInventaire()");
                        }
                    }
                }
            }
            db.Database.CloseConnection();
        }

        private static void definirParametres(DbCommand command, params object[] valeurs)
        {
            // Clearing first is required because the same command object is reused across
            // statements.
            command.Parameters.Clear();
            for (var i = 0; i < valeurs.Length; i++)
            {
                var parametre = command.CreateParameter();
                parametre.ParameterName = "@p" + i;
                parametre.Value = valeurs[i] ?? DBNull.Value;
                command.Parameters.Add(parametre);
            }
        }

        #endregion
    }
}
