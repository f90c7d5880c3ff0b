/*
 * Reads and writes the Taureaux table through the context supplied by BaseService. Single records
 * go through Entity Framework and are mapped between TaureauDto and the entity by
 * TaureauServiceMapper. Bulk work runs raw ADO.NET commands on the context's own connection. Each
 * of the three import paths parses text with TinyCsvParser into entities, drops rows that repeat a
 * key, and runs one command per row inside a transaction. Export writes semicolon-separated lines
 * whose columns follow the same order as the insert statement in ImportSqlCsv. The three import
 * methods set AutoDetectChangesEnabled to false on the shared context.
 */
using TelraDex.Common.Exceptions;
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using TelraDex.Resources;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using TinyCsvParser;
using TinyCsvParser.Tokenizer;

namespace TelraDex.Service.Taureau
{
    /// <summary>
    /// Every method works on the single db context and Log inherited from BaseService, so they
    /// share its connection and the entities it tracks.
    /// </summary>
    public class TaureauService : BaseService, ITaureauService
    {
        public TaureauService(TelraDexContext db, ILoggerProvider logProvider) : base(db, typeof(TaureauService), logProvider)
        {

        }

        public async Task<TaureauDto> AddAsync(TaureauDto taureau, string cheptelId)
        {
            // Uniqueness is checked on the triple NumeroOfficiel, PaysId and PaysUtilisationId,
            // which is the same key the imports use to drop repeated rows.
            if (await db.Taureaux.AnyAsync(o => o.NumeroOfficiel == taureau.NumeroOfficiel && o.PaysId == taureau.PaysId
                            && o.PaysUtilisationId == taureau.PaysUtilisationId))
            {
                throw new MetierException(AppResources.NumeroAnimalDejaAttribue);
            }

            // The caller's DateMaj is overwritten with local time, so the stored date is always
            // the time of the insert.
            taureau.DateMaj = DateTime.Now;

            var taureauDb = TaureauServiceMapper.ToTaureauEntity(taureau);

            try
            {
                db.Taureaux.Add(taureauDb);
                await db.SaveChangesAsync();

                return TaureauServiceMapper.ToTaureauDto(taureauDb);

            }
            catch (DbUpdateException ex)
            {
                Log.LogError(ex, "Erreur SQL");
                // The inner exception's message is appended because a DbUpdateException usually
                // carries the database error there; the ?. leaves only the resource text when
                // there is none.
                throw new MetierException(AppResources.ErreurSQL + " : " + ex.InnerException?.Message, ex);
            }
            catch (Exception ex)
            {
                // Detaching removes the failed entity from the change tracker, so a later
                // SaveChangesAsync on this shared context does not try to insert it again.
                db.Entry(taureauDb).State = EntityState.Detached;
                throw new MetierException(AppResources.ErreurSauvegarde, ex);
            }
        }

        /// <summary>
        /// Resolves add versus update from the Id and DateMaj. An empty Id is added, an unknown Id
        /// is added with that Id, and a known Id is updated only when the incoming DateMaj is
        /// strictly later. For example, stored 10:00 and incoming 09:00 changes nothing.
        /// SaveChangesAsync still runs, and the returned DTO is built from the incoming values, not
        /// the stored ones.
        /// </summary>
        public async Task<TaureauDto> SaveAsync(TaureauDto taureau)
        {
            var taureauToAddOrUpdate = TaureauServiceMapper.ToTaureauEntity(taureau);

            try
            {
                if (string.IsNullOrEmpty(taureauToAddOrUpdate.Id))
                {//cas ajout serveur
                    db.Taureaux.Add(taureauToAddOrUpdate);
                }
                else
                {//cas mise à jour serveur
                    // Find looks first among the entities the context already tracks and only
                    // queries the database when the Id is not among them.
                    var taureauDb = db.Taureaux.Find(taureauToAddOrUpdate.Id);

                    if (taureauDb == null)
                    {
                        db.Taureaux.Add(taureauToAddOrUpdate);
                    }
                    else if (taureauDb.DateMaj < taureauToAddOrUpdate.DateMaj)
                    {
                        // Find has just loaded and tracked a row with this Id, so DetachLocal is
                        // given the incoming entity and its Id before Update marks the incoming
                        // instance as modified.
                        db.DetachLocal<Entity.Taureau>(taureauToAddOrUpdate, taureauToAddOrUpdate.Id);

                        db.Taureaux.Update(taureauToAddOrUpdate);
                    }
                }

                await db.SaveChangesAsync();

                return TaureauServiceMapper.ToTaureauDto(taureauToAddOrUpdate);

            }
            catch (DbUpdateException ex)
            {
                Log.LogError(ex, "Erreur SQL");
                throw new MetierException(AppResources.ErreurSQL + " : " + ex.InnerException?.Message, ex);
            }
            catch (Exception ex)
            {
                // Only the general exception path detaches the entity; the DbUpdateException path
                // above logs and rethrows without touching its state.
                db.Entry(taureauToAddOrUpdate).State = EntityState.Detached; ;
                throw new MetierException(AppResources.ErreurSauvegarde, ex);
            }
        }

        public async Task<int> CountTaureauxAsync()
        {
            return await db.Taureaux.CountAsync();
        }

        public async Task DeleteAllAsync()
        {
            // The using block disposes the context's own connection after both statements have
            // run.
            using (DbConnection connection = db.Database.GetDbConnection())
            {
                await connection.OpenAsync();

                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = "DELETE FROM Taureaux";
                    await command.ExecuteNonQueryAsync();

                    // VACUUM is SQLite-specific; it runs only when the provider's connection class
                    // is named SqliteConnection and rebuilds the file after the mass delete.
                    if (connection.GetType().Name == "SqliteConnection")
                    {
                        command.CommandText = "VACUUM";
                        await command.ExecuteNonQueryAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty stream for light-version users, null if anything fails, and otherwise a
        /// stream positioned at 0 that holds one line per bull.
        /// </summary>
        public async Task<System.IO.Stream> Export(DateTime? dateMaj, string login)
        {
            // The flag is true when any user row with this login has isVersionLight set; an
            // unknown login gives false and a full export.
            var versionLight = db.Utilisateurs.Where(o => o.Login == login).Select(o=> o.isVersionLight).ToList().Any(o => o);

            if (versionLight)
            {
                return new MemoryStream();
            }

            System.IO.MemoryStream stream;

            try
            {
                db.Database.OpenConnection();

                // Each row becomes one string of nine fields joined by semicolons. The coalesce
                // makes Local read false when it is null in the database.
                var sql = "select concat(Id,\";\",DateMaj,\";\",Nom,\";\",NumeroOfficiel,\";\",NumeroTravail,\";\",PaysId,\";\",PaysUtilisationId,\";\",Race,\";\",coalesce(Local,false)) from Taureaux";

                StringBuilder rows = new StringBuilder();
                string result;

                using (var command = db.Database.GetDbConnection().CreateCommand())
                {
                    command.CommandType = CommandType.Text;

                    // With a date, only rows updated on or after it are exported (>= is
                    // inclusive); with null, the whole table is exported.
                    if (dateMaj != null)
                    {
                        var paramName = "@DateMaj";

                        sql += " where DateMaj >= " + paramName;

                        var param = command.CreateParameter();
                        param.DbType = DbType.DateTime;
                        param.ParameterName = paramName;
                        param.Value = dateMaj.Value;

                        command.Parameters.Add(param);
                    }

                    command.CommandText = sql;

                    using (var rd = await command.ExecuteReaderAsync())
                    {
                        while (await rd.ReadAsync())
                        {
                            // AppendLine ends each row with Environment.NewLine, which is the same
                            // separator the import methods pass to CsvReaderOptions.
                            rows.AppendLine(rd[0].ToString());
                        }
                    }
                }

                db.Database.CloseConnection();

                result = rows.ToString();

                stream = new System.IO.MemoryStream();
                var writer = new System.IO.StreamWriter(stream);

                // StreamWriter encodes as UTF-8 by default. Flush pushes the text into the
                // MemoryStream, and rewinding to 0 lets the caller read from the start.
                writer.Write(result);
                writer.Flush();
                stream.Position = 0;
            }
            catch(Exception e)
            {
                // The connection opened above is closed on failure as well, and the error is
                // logged and reported as a null return rather than rethrown.
                db.Database.CloseConnection();
                Log.LogError(e, "Export()");
                return null;
            }

            return stream;
        }

        public async Task<TaureauDto> GetTaureauByCodePaysAndNumeroAsync(string codePays, string numeroOfficiel)
        {
            // Including Pays makes the country code available to the filter and to the mapper.
            // When nothing matches, FirstOrDefaultAsync yields null, and that null is what reaches
            // ToTaureauDto.
            return TaureauServiceMapper.ToTaureauDto(await db.Taureaux.Include(o => o.Pays).FirstOrDefaultAsync(o => o.Pays.Code == codePays && o.NumeroOfficiel == numeroOfficiel));
        }

        public List<TaureauDto> GetTaureaux(string textHint)
        {
            // Both sides are upper-cased so the match ignores case; a null textHint throws here
            // before any query runs.
            var textHintUpper = textHint.ToUpper();

            // Null names and numbers are compared as empty strings. A bull matches when its name,
            // official number or working number contains the hint, and results are sorted by Race,
            // then by Nom.
            return db.Taureaux.Include(o => o.Pays).Where(o => (o.Nom ?? "").ToUpper().Contains(textHintUpper)
                                                       || ((o.NumeroOfficiel ?? "").ToUpper().Contains(textHintUpper)
                                                       || (o.NumeroTravail ?? "").ToUpper().Contains(textHintUpper)))
                                                      .OrderBy(o=>o.Race).ThenBy(o=>o.Nom).Select(o => TaureauServiceMapper.ToTaureauDto(o)).ToList();
        }

        /// <summary>
        /// Returns the slice of Taureaux that skips start rows and takes number rows, so start 20
        /// and number 10 gives the 21st to 30th rows in query order. Each DTO has IsFromFavoris set
        /// to true or false depending on whether the herd identified by cheptelId lists that bull
        /// in TaureauxCheptelComplement.
        /// </summary>
        public async Task<List<TaureauDto>> GetTaureauxAvecBornes(int start, int number, string cheptelId)
        {
            // The whole favourite list of the herd is loaded, not just the current page, and is
            // compared to the page by Id below.
            var favoris = db.TaureauxCheptelComplement.Where(o=>o.IdCheptel == cheptelId).Select(o=> TaureauServiceMapper.ToTaureauDto(o.Taureau)).ToList();

            var list = await db.Taureaux.Skip(start).Take(number).Select(o => TaureauServiceMapper.ToTaureauDto(o)).ToListAsync();

            foreach (var fav in favoris)
            {
                var toMark = list.Where(o => o.Id == fav.Id).FirstOrDefault();
                if (toMark != null)
                {
                    toMark.IsFromFavoris = true;
                }
            }

            // After marking, any DTO still holding null is set to false, so callers never see an
            // unset flag.
            list.ForEach(o => { if (!o.IsFromFavoris.HasValue) o.IsFromFavoris = false; });

            return list;
        }

        public async Task<List<TaureauDto>> GetTaureauxWithNameOrNumeroOfficiel(string critere)
        {
            // Nom and NumeroOfficiel are read without a null fallback here, unlike in GetTaureaux.
            return await db.Taureaux
                .Where(o => o.Nom.ToUpper().Contains(critere.ToUpper())
                         || o.NumeroOfficiel.ToUpper().Contains(critere.ToUpper())).Select(o => TaureauServiceMapper.ToTaureauDto(o)).ToListAsync();
        }

        /// <summary>
        /// Loads a semicolon-separated file in the external layout. Country codes are turned into
        /// PaysId through CsvTaureauExternalMapping, every row gets the "FR" country as
        /// PaysUtilisationId, and today's date is used as DateMaj. All rows are inserted in one
        /// transaction.
        /// </summary>
        public async Task ImportExternalCsv(string csv)
        {
            db.ChangeTracker.AutoDetectChangesEnabled = false;

            // ToDictionary throws if two Pays rows share a code. The "FR" lookup below throws
            // KeyNotFoundException if no country has that code.
            var dicoPays = db.Pays.ToDictionary(k => k.Code, v => v.Id);
            var paysUtilisationId = dicoPays["FR"];

            // The second argument trims each token, so spaces around the semicolons are dropped
            // before mapping.
            var tokenizer = new StringSplitTokenizer(new[] { ';' }, true);
            var csvParserOptions = new CsvParserOptions(csvHasHeader: false, tokenizer: tokenizer);

            var csvMapper = new CsvTaureauExternalMapping(dicoPays);

            var csvParser = new CsvParser<TelraDex.Entity.Taureau>(csvParserOptions, csvMapper);

            CsvReaderOptions csvOptions = new CsvReaderOptions(new[] { Environment.NewLine });

            var results = csvParser.ReadFromString(csvOptions, csv).ToList();

            // VerifierLignesCsv receives every parsed result before any o.Result is read below.
            VerifierLignesCsv(results);

            var dateDuJour = DateTime.Now;

            // Rows repeating the key NumeroOfficiel, PaysId and PaysUtilisationId keep their first
            // occurrence. For example, two lines with number 123 and the same country insert one
            // bull.
            var taureauxAInserer = results.Select(o => new TelraDex.Entity.Taureau()
            {
                DateMaj = dateDuJour,
                Nom = o.Result.Nom.Trim(),
                NumeroOfficiel = o.Result.NumeroOfficiel.Trim(),
                NumeroTravail = o.Result.NumeroTravail.Trim(),
                PaysId = o.Result.PaysId,
                PaysUtilisationId = paysUtilisationId,
                Race = o.Result.Race
            })
                             .GroupBy(g=> new { g.NumeroOfficiel, g.PaysId, g.PaysUtilisationId})
                             .Select(o => o.First())
                             .ToList();

            try
            {
                db.Database.OpenConnection();

                var sqlInsert = "INSERT INTO Taureaux(Id,DateMaj,Nom,NumeroOfficiel,NumeroTravail,PaysId,PaysUtilisationId,Race) VALUES (@Id,@DateMaj,@Nom,@NumeroOfficiel,@NumeroTravail,@PaysId,@PaysUtilisationId,@Race)";

                using (var transaction = db.Database.BeginTransaction())
                {
                    using (var command = db.Database.GetDbConnection().CreateCommand())
                    {
                        command.Transaction = transaction.GetDbTransaction();
                        command.CommandType = CommandType.Text;

                        command.CommandText = sqlInsert;

                        foreach (var t in taureauxAInserer)
                        {
                            // Parameters are cleared on each pass so every row starts from a fresh
                            // set; each row also gets a new GUID as Id.
                            command.Parameters.Clear();
                            AddParameter(command, "@Id", Guid.NewGuid().ToString());
                            // DateMaj is written as a date-only string, so the time part of
                            // dateDuJour is not stored by this import.
                            AddParameter(command, "@DateMaj", dateDuJour.ToString("yyyy-MM-dd"));
                            AddParameter(command, "@Nom", t.Nom);
                            AddParameter(command, "@NumeroOfficiel", t.NumeroOfficiel);
                            AddParameter(command, "@NumeroTravail", t.NumeroTravail);
                            AddParameter(command, "@PaysId", t.PaysId);
                            AddParameter(command, "@PaysUtilisationId", paysUtilisationId);
                            AddParameter(command, "@Race", t.Race);

                            await command.ExecuteNonQueryAsync();
                        }
                    }

                    transaction.Commit();
                }

                db.Database.CloseConnection();
            }
            catch(Exception e)
            {
                Log.LogError(e, "ImportExternalCsv()");
                // The bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        public async Task ImportForDatabaseServerInit()
        {
          // The argument must be the full manifest resource name, namespace included, for getFile
          // to find the embedded csv.
          string csv = getFile("TelraDex.Service.Taureau.taureaux.csv");

          await ImportExternalCsv(csv);
        }

        /// <summary>
        /// Restores rows in the format produced by Export, keeping each row's own Id, DateMaj,
        /// countries and Local flag. After deduplication, count is called before each insert with
        /// the running index and the total, so 3 rows give (1,3), (2,3) and (3,3).
        /// </summary>
        public async Task ImportSqlCsv(string csv, Action<int, int> count)
        {
            var tokenizer = new StringSplitTokenizer(new[] { ';' }, true);
            var csvParserOptions = new CsvParserOptions(csvHasHeader: false, tokenizer: tokenizer);

            var csvMapper = new CsvTaureauSqlMapping();

            var csvParser = new CsvParser<TelraDex.Entity.Taureau>(csvParserOptions, csvMapper);

            CsvReaderOptions csvOptions = new CsvReaderOptions(new[] { Environment.NewLine });

            var results = csvParser.ReadFromString(csvOptions, csv).ToList();

            VerifierLignesCsv(results);

            var taureauxAInserer = results.Select(o => new TelraDex.Entity.Taureau()
            {
                Id = o.Result.Id,
                DateMaj = o.Result.DateMaj,
                Nom = o.Result.Nom.Trim(),
                NumeroOfficiel = o.Result.NumeroOfficiel.Trim(),
                NumeroTravail = o.Result.NumeroTravail.Trim(),
                PaysId = o.Result.PaysId,
                PaysUtilisationId = o.Result.PaysUtilisationId,
                Race = o.Result.Race,
                Local = o.Result.Local
            })
                             .GroupBy(g => new { g.NumeroOfficiel, g.PaysId, g.PaysUtilisationId })
                             .Select(o => o.First())
                             .ToList();

            // Change detection is switched off for the bulk insert and switched back on both after
            // the commit and in the failure path.
            db.ChangeTracker.AutoDetectChangesEnabled = false;

            using (var transaction = db.Database.BeginTransaction())
            {
                try
                {
                    // SQLite's INSERT OR REPLACE replaces any existing row that conflicts on a
                    // unique key, so importing an export over existing data overwrites matching
                    // rows instead of failing.
                    string sqlAdoNet = "INSERT OR REPLACE INTO Taureaux(Id,DateMaj,Nom,NumeroOfficiel,NumeroTravail,PaysId,PaysUtilisationId,Race,Local) VALUES (@Id,@DateMaj,@Nom,@NumeroOfficiel,@NumeroTravail,@PaysId,@PaysUtilisationId,@Race,@Local)";

                    var dbTransaction = transaction.GetDbTransaction();

                    using (DbCommand command = db.Database.GetDbConnection().CreateCommand())
                    {
                        command.Transaction = dbTransaction;

                        int i = 0;
                        int total = taureauxAInserer.Count();

                        foreach (var taureau in taureauxAInserer)
                        {
                            count(++i, total);

                            command.CommandText = sqlAdoNet;
                            command.Parameters.Clear();
                            AddParameter(command, "@Id", taureau.Id);
                            // The "O" round-trip format keeps the full date, time and kind of
                            // DateMaj, unlike the date-only string used in ImportExternalCsv.
                            AddParameter(command, "@DateMaj", taureau.DateMaj.ToString("O"));
                            AddParameter(command, "@Nom", taureau.Nom);
                            AddParameter(command, "@NumeroOfficiel", taureau.NumeroOfficiel);
                            AddParameter(command, "@NumeroTravail", taureau.NumeroTravail);
                            AddParameter(command, "@PaysId", taureau.PaysId);
                            AddParameter(command, "@PaysUtilisationId", taureau.PaysUtilisationId);
                            AddParameter(command, "@Race", taureau.Race);
                            // Local is written as "1" or "0", and a null Local is stored as "0".
                            AddParameter(command, "@Local", taureau.Local == true ? "1" : "0");
                            await command.ExecuteNonQueryAsync();
                        }
                    }

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    // On any failure the whole batch is rolled back, so either every row of the
                    // file is applied or none is.
                    transaction.Rollback();
                    Log.LogError(e, "ImportSqlCsv()");
                    db.ChangeTracker.AutoDetectChangesEnabled = true;
                    throw;
                }
            }

            db.ChangeTracker.AutoDetectChangesEnabled = true;
        }

        /// <summary>
        /// Applies fixed-width inventory lines. Each line is cut into seven columns given as start
        /// and end character positions. Only valid lines whose CodeVSE equals "TARE" are kept.
        /// Lines whose TypeVSE is "INV" delete the matching bull, and all other kept lines update
        /// or insert one. Both steps run in one transaction.
        /// </summary>
        public async Task ImportTaureauxInventaire(string lines)
        {
            var dicoPays = db.Pays.ToDictionary(k => k.Code, v => v.Id);
            var paysUtilisationId = dicoPays["FR"];

            var tokenizer = new FixedLengthTokenizer(new[] { new TinyCsvParser.Tokenizer.FixedLengthTokenizer.ColumnDefinition(18, 21),
                                                                 new TinyCsvParser.Tokenizer.FixedLengthTokenizer.ColumnDefinition(21,25),
                                                                 new TinyCsvParser.Tokenizer.FixedLengthTokenizer.ColumnDefinition(62,64),
                                                                 new TinyCsvParser.Tokenizer.FixedLengthTokenizer.ColumnDefinition(64,76),
                                                                 new TinyCsvParser.Tokenizer.FixedLengthTokenizer.ColumnDefinition(76,81),
                                                                 new TinyCsvParser.Tokenizer.FixedLengthTokenizer.ColumnDefinition(81,83),
                                                                 new TinyCsvParser.Tokenizer.FixedLengthTokenizer.ColumnDefinition(83,93),
                                                                }, false);
            var csvParserOptions = new CsvParserOptions(csvHasHeader: false, tokenizer: tokenizer);

            var csvMapper = new CsvTaureauInventaireMapping(dicoPays);

            var csvParser = new CsvParser<TaureauInventaire>(csvParserOptions, csvMapper);

            CsvReaderOptions csvOptions = new CsvReaderOptions(new[] { Environment.NewLine });

            // Lines that fail to parse are dropped silently here rather than passed to
            // VerifierLignesCsv as in the other imports.
            var taureauInventaires = csvParser.ReadFromString(csvOptions, lines)
                                             .Where(o => o.IsValid && o.Result.CodeVSE == "TARE")
                                             .ToList();

            var dateDuJour = DateTime.Now;
            
            var taureauxAInsererOuAMAJ = taureauInventaires.Where(o=> o.Result.TypeVSE != "INV").Select(o => new TelraDex.Entity.Taureau()
            {
                DateMaj = dateDuJour,
                Nom = o.Result.Nom.Trim(),
                NumeroOfficiel = o.Result.NumeroOfficiel.Trim(),
                NumeroTravail = o.Result.NumeroTravail.Trim(),
                PaysId = o.Result.PaysId,
                PaysUtilisationId = paysUtilisationId,
                Race = o.Result.Race
            })
                             .ToList();

            var taureauxSuppr = taureauInventaires.Where(o => o.Result.TypeVSE == "INV").Select(o => new TelraDex.Entity.Taureau()
            {
                DateMaj = dateDuJour,
                Nom = o.Result.Nom.Trim(),
                NumeroOfficiel = o.Result.NumeroOfficiel.Trim(),
                NumeroTravail = o.Result.NumeroTravail.Trim(),
                PaysId = o.Result.PaysId,
                PaysUtilisationId = paysUtilisationId,
                Race = o.Result.Race
            })
                             .ToList();

            db.ChangeTracker.AutoDetectChangesEnabled = false;

            using (var transaction = db.Database.BeginTransaction())
            {
                try
                {
                    var dbTransaction = transaction.GetDbTransaction();

                    using (DbCommand command = db.Database.GetDbConnection().CreateCommand())
                    {
                        command.Transaction = dbTransaction;

                       var sqlInsert = "INSERT INTO Taureaux(Id,DateMaj,Nom,NumeroOfficiel,NumeroTravail,PaysId,PaysUtilisationId,Race) VALUES (@Id,@DateMaj,@Nom,@NumeroOfficiel,@NumeroTravail,@PaysId,@PaysUtilisationId,@Race) ON DUPLICATE KEY UPDATE DateMaj = @DateMaj, Nom = @Nom, NumeroTravail = @NumeroTravail, Race = @Race";

                        foreach (var taureau in taureauxAInsererOuAMAJ)
                        {
                            // The WHERE clause strips leading zeros from the incoming number
                            // before comparing, and also requires the same Nom and PaysId. For
                            // example, incoming 0012345 matches a stored 12345 and rewrites it as
                            // 0012345.
                            var sqlUpdate = "UPDATE Taureaux SET NumeroOfficiel = @NumeroOfficiel, DateMaj = @DateMaj, NumeroTravail = @NumeroTravail, Race = @Race WHERE TRIM(LEADING '0' FROM @NumeroOfficiel) = NumeroOfficiel AND Nom = @Nom AND PaysId = @PaysId";

                            command.CommandText = sqlUpdate;
                            command.Parameters.Clear();
                            AddParameter(command, "@NumeroOfficiel", taureau.NumeroOfficiel);
                            AddParameter(command, "@DateMaj", taureau.DateMaj.ToString("yyyy-MM-dd HH:mm:ss"));
                            AddParameter(command, "@NumeroTravail", taureau.NumeroTravail);
                            AddParameter(command, "@Race", taureau.Race);
                            AddParameter(command, "@Nom", taureau.Nom);
                            AddParameter(command, "@PaysId", taureau.PaysId);

                            // When the update touched no row, the insert runs with the parameters
                            // already set plus a new Id and PaysUtilisationId, because the list is
                            // not cleared between the two statements.
                            if (await command.ExecuteNonQueryAsync() == 0)
                            {
                                command.CommandText = sqlInsert;
                                AddParameter(command, "@Id", Guid.NewGuid().ToString());
                                AddParameter(command, "@PaysUtilisationId", taureau.PaysUtilisationId);

                                await command.ExecuteNonQueryAsync();
                            }
                        }

                        // A deletion matches on the exact official number, country and the "FR"
                        // usage country, with no stripping of leading zeros.
                        var sqlDelete = "DELETE FROM Taureaux WHERE PaysId = @PaysId AND PaysUtilisationId = @PaysUtilisationId AND NumeroOfficiel = @NumeroOfficiel";

                        foreach (var taureau in taureauxSuppr)
                        {
                            command.CommandText = sqlDelete;
                            command.Parameters.Clear();
                            AddParameter(command, "@PaysId", taureau.PaysId);
                            AddParameter(command, "@PaysUtilisationId", taureau.PaysUtilisationId);
                            AddParameter(command, "@NumeroOfficiel", taureau.NumeroOfficiel);
                            
                            await command.ExecuteNonQueryAsync();
                        }
                    }

                    transaction.Commit();
                }
                catch (Exception e)
                {
                    // Rolling back undoes both the updates and inserts and the deletions, then
                    // logs, restores change detection and rethrows.
                    transaction.Rollback();
                    Log.LogError(e, "ImportTaureauxInventaire()");
                    db.ChangeTracker.AutoDetectChangesEnabled = true;
                    throw;
                }
            }

            db.ChangeTracker.AutoDetectChangesEnabled = true;
        }

        /// <summary>
        /// A null value is sent as an empty string, so null names or numbers are stored as ""
        /// rather than NULL. No DbType is set, so the provider infers one from the string.
        /// </summary>
        private static void AddParameter(DbCommand command, string name, string value)
        {
            var param = command.CreateParameter();
            param.ParameterName = name;
            param.Value = value ?? string.Empty;
            command.Parameters.Add(param);
        }

        /// <summary>
        /// Returns null when no embedded resource has this exact name. Read errors are logged as
        /// critical and rethrown as a plain Exception that names the resource.
        /// </summary>
        public string getFile(string namespaceAndFileName)
        {
            try
            {
                using (Stream stream = typeof(TaureauService).GetTypeInfo().Assembly.GetManifestResourceStream(namespaceAndFileName))
                {
                    if (stream != null)
                    {
                        using (var reader = new System.IO.StreamReader(stream, Encoding.UTF8))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.LogCritical(ex, nameof(getFile));
                throw new Exception("Failed to read Embedded Resource " + namespaceAndFileName);
            }
        }

        /// <summary>
        /// Returns only bulls whose Local is true. After mapping, Pays and PaysUtilisation are set
        /// to null on every DTO, whatever the mapper filled in.
        /// </summary>
        public async Task<List<TaureauDto>> GetAllTaureauxLocaux()
        {
            List<TaureauDto> taureaux = await db.Taureaux.Where(o=> o.Local == true).Select(o => TaureauServiceMapper.ToTaureauDto(o)).ToListAsync();

            foreach(var t in taureaux)
            {
                t.Pays = null;
                t.PaysUtilisation = null;
            }
            
            return taureaux;
        }
    }
}
