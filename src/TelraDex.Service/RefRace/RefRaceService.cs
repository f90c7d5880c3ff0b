/*
 * Reads and writes the race reference table through a fixed-width inventory import, a list of
 * display labels, a semicolon-joined export filtered by update date when one is given, and an
 * import of that export. Both imports parse with TinyCsvParser and switch off change-tracking
 * auto-detection. They then run one parameterised command per row inside a single transaction, so
 * any failing row rolls back the whole batch and is rethrown. Export buffers every row in memory
 * before returning a stream.
 */
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TinyCsvParser.Mapping;
using TinyCsvParser.Tokenizer;

namespace TelraDex.Service.RefRace
{
    /// <summary>
    /// Le service de gestion de la table des Races
    /// </summary>
    public class RefRaceService : BaseService, IRefRaceService
    {
        /// <summary>
        /// Construtreur de l'objet
        /// </summary>
        /// <param name="db"></param>
        /// <param name="logProvider"></param>
        public RefRaceService(TelraDexContext db, ILoggerProvider logProvider) : base(db, typeof(RefRaceService), logProvider) { }

        /// <summary>
        /// Import le référentiel Race
        /// </summary>
        /// <param name="lines"></param>
        public async Task ImportRefRaceInventaire(string lines)
        {
            //Lecture de l'inventaire
            FixedLengthTokenizer tokenizer = new FixedLengthTokenizer(
                                                            new FixedLengthTokenizer.ColumnDefinition(0, 2), //IdRace,
                                                            new FixedLengthTokenizer.ColumnDefinition(3, 33), //LibelleCourt
                                                            new FixedLengthTokenizer.ColumnDefinition(34, 47)); //Libelle

            //TinyCsvParser
            var csvParserOptions = new TinyCsvParser.CsvParserOptions(false, tokenizer);
            // Token 0 (characters 0 to 1) goes to IdRace, token 1 (characters 3 to 32) to
            // LibelleCourt and token 2 (characters 34 to 46) to Libelle, so characters 2 and 33
            // are never read.
            var csvMapper = new CsvRaceMapping();
            var csvParser = new TinyCsvParser.CsvParser<RefRaceInventaire>(csvParserOptions, csvMapper);

            //Les options pour que les liens soient séparés par une nouvelle ligne
            var readerOptions = new TinyCsvParser.CsvReaderOptions(new[] { Environment.NewLine });

            //Converti en table, sans les lignes qui ne se lisent pas
            var inventaires = csvParser.ReadFromString(readerOptions, lines).Where(o => o.IsValid).ToList();

            //Les refs qu'on importe
            DateTime now = DateTime.Now;
            // Only rows that parsed are mapped, and all of them share the one DateMaj taken above.
            // Labels are trimmed of padding, while IdRace is kept exactly as cut.
            var refs = inventaires.Select(o => new TelraDex.Entity.RefRace()
            {
                DateMaj = now,
                IdRace = o.Result.IdRace,
                LibelleCourt = o.Result.LibelleCourt.Trim(),
                Libelle = o.Result.Libelle.Trim(),
            }).ToList();

            //Audit sauvegarde le DateCreation et DateMaj systématiquement. Pour les imports il faut les changer en brute
            db.ChangeTracker.AutoDetectChangesEnabled = false;
            using (var transaction = db.Database.BeginTransaction())
            {
                try
                {
                    DbTransaction t = transaction.GetDbTransaction();
                    using (DbCommand command = db.Database.GetDbConnection().CreateCommand())
                    {
                        // The command is enlisted in the EF transaction, so its inserts follow the
                        // commit and the rollback.
                        command.Transaction = t;
                        // A new key is inserted, and a row whose key already exists has all four
                        // columns overwritten, so re-importing the same inventory only refreshes
                        // DateMaj.
                        string sqlInsert = "INSERT INTO RefRace(DateMaj,IdRace,LibelleCourt,Libelle) VALUES (@DateMaj,@IdRace,@LibelleCourt,@Libelle) ON DUPLICATE KEY UPDATE DateMaj = @DateMaj, IdRace = @IdRace, LibelleCourt = @LibelleCourt, Libelle = @Libelle";
                        foreach (TelraDex.Entity.RefRace race in refs)
                        {
                            // Single quotes are stripped from both labels, so O'A is stored as OA;
                            // this also changes the objects held in refs.
                            race.Libelle = race.Libelle.Replace("'", "");   
                            race.LibelleCourt = race.LibelleCourt.Replace("'", "");
                            // The reused command is cleared on each pass; otherwise the second row
                            // would add duplicate parameter names.
                            command.Parameters.Clear();
                            command.CommandText = sqlInsert;
                            // DateMaj is bound as text with second precision.
                            AddParameter(command, "@DateMaj", race.DateMaj.ToString("yyyy-MM-dd HH:mm:ss"));
                            AddParameter(command, "@IdRace", race.IdRace);
                            AddParameter(command, "@LibelleCourt", race.LibelleCourt);
                            AddParameter(command, "@Libelle", race.Libelle);
                            await command.ExecuteNonQueryAsync();
                        }
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    Log.LogError(ex, nameof(ImportRefRaceInventaire) + "()");
                    // Auto-detection is restored here too, because the rethrow skips the reset
                    // after the using block.
                    db.ChangeTracker.AutoDetectChangesEnabled = true;
                    throw;
                }

            }

            db.ChangeTracker.AutoDetectChangesEnabled = true;
        }

   

        /// <summary>
        /// Retourne la liste des races dans la BD
        /// </summary>
        /// <returns></returns>
        public async Task<List<string>> GetRaces()
        {
            // The projection runs in the database and loads every race, with no filter or
            // ordering.
            List<RefRaceDto> races = await db.RefRace.Select(o => new RefRaceDto()
            {
                DateMaj = o.DateMaj,
                Libelle = o.Libelle,
                LibelleCourt = o.LibelleCourt,
                IdRace = o.IdRace,

            }).ToListAsync();

            List<string> ret = new List<string>(); 
            foreach (RefRaceDto race in races)
            {
                // IdRace 12 with an empty LibelleCourt and Libelle X gives "12 - X"; a non-empty
                // LibelleCourt would be used instead.
                if (String.IsNullOrEmpty(race.LibelleCourt))
                {
                    ret.Add(race.IdRace + " - " + race.Libelle);
                }
                else
                {
                    ret.Add(race.IdRace + " - " + race.LibelleCourt);
                }
            }

            return ret;
        }

        /// <summary>
        /// Export la table au format Csv
        /// </summary>
        /// <returns></returns>
        public async Task<Stream> Export(DateTime? dateMaj)
        {
            try
            {
                // The raw command needs an open connection; it is closed again on both the success
                // and the error paths.
                db.Database.OpenConnection();
                // Each row comes back as IdRace;DateMaj;Libelle;LibelleCourt, the positions
                // CsvRaceExternalMapping reads, so ImportSqlCsv can read the output back.
                var query = "select concat(IdRace,\";\",DateMaj,\";\",Libelle,\";\",LibelleCourt) from RefRace";
                StringBuilder rows = new StringBuilder();
                using (var command = db.Database.GetDbConnection().CreateCommand())
                {
                    command.CommandType = CommandType.Text;

                    // With a date, only rows whose DateMaj is at or after it are returned, and the
                    // date is bound as a parameter.
                    if (dateMaj != null)
                    {
                        String paramName = "@DateMaj";
                        query += " where DateMaj >= " + paramName;

                        DbParameter param = command.CreateParameter();
                        param.DbType = DbType.DateTime;
                        param.ParameterName = paramName;
                        param.Value = dateMaj.Value;

                        command.Parameters.Add(param);

                    }

                    command.CommandText = query;

                    using (DbDataReader rd = await command.ExecuteReaderAsync())
                    {
                        while (await rd.ReadAsync())
                        {
                            // AppendLine ends each row with Environment.NewLine, the separator the
                            // import's reader options split on.
                            rows.AppendLine(rd[0].ToString());
                        }
                    }
                }

                db.Database.CloseConnection();

                string csvToReturn = rows.ToString();
                // The writer is flushed but not disposed, because disposing it would close the
                // returned stream; the position is reset so the caller reads from the start.
                MemoryStream memStream = new MemoryStream();
                StreamWriter strWriter = new StreamWriter(memStream);
                strWriter.Write(csvToReturn);
                strWriter.Flush();
                memStream.Position = 0;
                return memStream;
            }
            catch (Exception er)
            {
                // Errors are logged but not rethrown, so callers get null instead of a stream.
                db.Database.CloseConnection();
                Log.LogError(er, nameof(Export) + "()");
            }

            return null;
        }

        /// <summary>
        /// Import la table depuis la sauvegarde globale
        /// </summary>
        /// <param name="csv"></param>
        /// <returns></returns>
        public async Task ImportSqlCsv(string csv, Action<int, int> count)
        {
            //Lecture du fichier export
            StringSplitTokenizer tokenizer = new StringSplitTokenizer(new char[] { ';' }, true);

            //TinyCsvParser
            var csvParserOptions = new TinyCsvParser.CsvParserOptions(false, tokenizer);
            // Positions 0 to 3 are read as IdRace, DateMaj, Libelle and LibelleCourt, the order
            // Export writes, and DateMaj goes through the default converter.
            var csvMapper = new CsvRaceExternalMapping();
            var csvParser = new TinyCsvParser.CsvParser<TelraDex.Entity.RefRace>(csvParserOptions, csvMapper);

            //Les options pour que les liens soient séparés par une nouvelle ligne
            var readerOptions = new TinyCsvParser.CsvReaderOptions(new[] { Environment.NewLine });

            //Converti en table
            var export = csvParser.ReadFromString(readerOptions, csv).ToList();

            VerifierLignesCsv(export);

            //Les Races qu'on import
            IEnumerable<TelraDex.Entity.RefRace> races = export.Select(o => new TelraDex.Entity.RefRace()
            {
                IdRace = o.Result.IdRace,
                DateMaj = o.Result.DateMaj,
                Libelle = o.Result.Libelle.Trim(),
                LibelleCourt = o.Result.LibelleCourt.Trim(),
            }).ToList();

            //Audit sauvegarde le DateCreation et DateMaj systématiquement. Pour les imports il faut les changer en brute
            db.ChangeTracker.AutoDetectChangesEnabled = false;

            // As in the inventory import, the whole batch runs in one transaction with the command
            // enlisted in it.
            using (var transaction = db.Database.BeginTransaction())
            {
                try
                {
                    // INSERT OR REPLACE swaps a row whose key already exists for the new one as a
                    // whole.
                    string sql = "INSERT OR REPLACE INTO RefRace(IdRace,DateMaj,Libelle,LibelleCourt) VALUES (@IdRace,@DateMaj,@Libelle,@LibelleCourt)";
                    DbTransaction t = transaction.GetDbTransaction();
                    using (DbCommand command = db.Database.GetDbConnection().CreateCommand())
                    {
                        command.Transaction = t;

                        int i = 0;
                        int total = races.Count();
                        foreach (TelraDex.Entity.RefRace race in races)
                        {
                            // Progress is reported before each insert and counts from one: three
                            // races give (1,3), (2,3), (3,3).
                            count(++i, total);
                            command.Parameters.Clear();
                            command.CommandText = sql;
                            AddParameter(command, "@IdRace", race.IdRace);
                            // The round-trip O format keeps fractional seconds and the DateTime
                            // kind, unlike the seconds-only text of the inventory import.
                            AddParameter(command, "@DateMaj", race.DateMaj.ToString("O"));
                            AddParameter(command, "@Libelle", race.Libelle);
                            AddParameter(command, "@LibelleCourt", race.LibelleCourt);
                            await command.ExecuteNonQueryAsync();
                        }
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    Log.LogError(ex, nameof(ImportSqlCsv) + "()");
                    db.ChangeTracker.AutoDetectChangesEnabled = true;
                    throw;
                }

            }

            db.ChangeTracker.AutoDetectChangesEnabled = true;
        }

        /// <summary>
        /// Ajoute un paramètre à la commande
        /// </summary>
        /// <param name="command"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        private static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter param = command.CreateParameter();
            param.ParameterName = name;
            // A null value becomes DBNull.Value, which is how ADO.NET sends SQL NULL.
            param.Value = value ?? DBNull.Value;
            command.Parameters.Add(param);
        }
    }
}
