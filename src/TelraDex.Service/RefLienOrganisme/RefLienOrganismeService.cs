using TelraDex.Db;
using TelraDex.Entity;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using System;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using TinyCsvParser.Tokenizer;

namespace TelraDex.Service.RefLienOrganisme
{
    /// <summary>
    /// Le service de gestion des correspondances Cheptel <> Organisme
    /// </summary>
    public class RefLienOrganismeService : BaseService, IRefLienOrganismeService
    {
        /// <summary>
        /// Construtreur de l'objet
        /// </summary>
        /// <param name="db"></param>
        /// <param name="logProvider"></param>
        public RefLienOrganismeService(TelraDexContext db, ILoggerProvider logProvider) : base(db, typeof(RefLienOrganismeService), logProvider) { }

        /// <summary>
        /// Recupere le code organisme à partir du numero du cheptel et du code pays
        /// </summary>
        /// <param name="numeroCheptel"></param>
        /// <param name="paysId"></param>
        /// <returns></returns>
        public async Task<string> GetCodeOrganismeAsync(string numeroCheptel, string paysId)
        {
            // The first lookup needs an exact match on both cheptel number and country.
            TelraDex.Entity.RefLienOrganisme result = await  db.RefLienOrganisme.FirstOrDefaultAsync(o => o.NumeroCheptel == numeroCheptel && o.CodePays == paysId);
            if (result != null)
            {
                return result.ToRefLienOrganismeDto().CodeOrganisme;
            }

            // Fallback: the first row whose department equals the first two characters of
            // numeroCheptel, whatever its country. A number shorter than two characters throws
            // ArgumentOutOfRangeException.
            result = await db.RefLienOrganisme.FirstOrDefaultAsync(o => o.NumeroDepartement == numeroCheptel.Substring(0, 2));
            if (result != null)
            {
                return result.ToRefLienOrganismeDto().CodeOrganisme;
            }

            // Fixed code returned when neither lookup matches.
            return "C890";
        }

        /// <summary>
        /// Regarde si le cheptel est enregistré dans la ref des organismes
        /// </summary>
        /// <param name="numeroCheptel"></param>
        /// <returns></returns>
        public async Task<bool> IsCheptelInOrganisme(string numeroCheptel)
        {
            // Matches on the number alone, whatever the country.
            TelraDex.Entity.RefLienOrganisme result = await db.RefLienOrganisme.FirstOrDefaultAsync(o => o.NumeroCheptel == numeroCheptel);
            return result != null;
        }

        /// <summary>
        /// Import le référentiel LienOrganisme
        /// </summary>
        /// <param name="lines"></param>
        public async Task ImportRefLienOrgaInventaire(string lines)
        {
            //Lecture de l'inventaire
            FixedLengthTokenizer tokenizer = new FixedLengthTokenizer(
                                                            new FixedLengthTokenizer.ColumnDefinition(0, 2), //Departement
                                                            new FixedLengthTokenizer.ColumnDefinition(3, 11), //Numero Cheptel
                                                            new FixedLengthTokenizer.ColumnDefinition(12, 14), //Code Pays
                                                            new FixedLengthTokenizer.ColumnDefinition(15, 19)); //Code organisme

            //TinyCsvParser
            var csvParserOptions = new TinyCsvParser.CsvParserOptions(false, tokenizer);
            // The tokenizer ranges are start-inclusive and end-exclusive. A 19-character line
            // gives the department from characters 0-1, the cheptel from 3-10, the country from
            // 12-13 and the organisme from 15-18. Characters 2, 11 and 14 are skipped.
            var csvMapper = new CsvRefLienOrganismeMapping();
            var csvParser = new TinyCsvParser.CsvParser<RefLienOrganismeInventaire>(csvParserOptions, csvMapper);

            //Les options pour que les liens soient séparés par une nouvelle ligne
            var readerOptions = new TinyCsvParser.CsvReaderOptions(new[] { Environment.NewLine });

            //Converti en table, sans les lignes qui ne se lisent pas
            var inventaires = csvParser.ReadFromString(readerOptions, lines).Where(o => o.IsValid).ToList();

            //Les refs qu'on importe
            DateTime now = DateTime.Now;
            // All rows share one DateMaj. NumeroCheptel and CodePays are trimmed, while the
            // department and organisme code are kept as read.
            var refs = inventaires.Select(o => new TelraDex.Entity.RefLienOrganisme()
            {
                DateMaj = now,
                NumeroDepartement = o.Result.Departement,
                NumeroCheptel = o.Result.NumeroCheptel.Trim(),
                CodePays = o.Result.CodePays.Trim(),
                CodeOrganisme = o.Result.CodeOrganisme
            }).ToList();

            //Audit sauvegarde le DateCreation et DateMaj systématiquement. Pour les imports il faut les changer en brute
            db.ChangeTracker.AutoDetectChangesEnabled = false;


            // Every row is committed together or none is. ON DUPLICATE KEY UPDATE overwrites a row
            // that already exists under the table's unique key, so importing the same file twice
            // does not duplicate it.
            using (var transaction = db.Database.BeginTransaction())
            {
                try
                {
                    // The raw command is bound to the EF transaction so that its inserts roll back
                    // with it.
                    DbTransaction t = transaction.GetDbTransaction();
                    using (DbCommand command = db.Database.GetDbConnection().CreateCommand())
                    {
                        command.Transaction = t;
                        string sqlInsert = "INSERT INTO RefLienOrganisme(DateMaj,CodeOrganisme,NumeroDepartement,NumeroCheptel,CodePays) VALUES (@DateMaj,@CodeOrganisme,@NumeroDepartement,@NumeroCheptel,@CodePays) ON DUPLICATE KEY UPDATE DateMaj = @DateMaj, CodeOrganisme = @CodeOrganisme, NumeroDepartement = @NumeroDepartement, NumeroCheptel = @NumeroCheptel, CodePays = @CodePays";
                        foreach (TelraDex.Entity.RefLienOrganisme rOrga in refs)
                        {
                            // The same command object is reused for every row, so the previous
                            // row's parameters must go first.
                            command.Parameters.Clear();
                            command.CommandText = sqlInsert;
                            // DateMaj is sent as "yyyy-MM-dd HH:mm:ss" text, which drops
                            // fractional seconds.
                            AddParameter(command, "@DateMaj", rOrga.DateMaj.ToString("yyyy-MM-dd HH:mm:ss"));
                            AddParameter(command, "@CodeOrganisme", rOrga.CodeOrganisme);
                            AddParameter(command, "@NumeroDepartement", rOrga.NumeroDepartement);
                            AddParameter(command, "@NumeroCheptel", rOrga.NumeroCheptel);
                            AddParameter(command, "@CodePays", rOrga.CodePays);
                            await command.ExecuteNonQueryAsync();
                        }
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Change detection is switched back on before rethrowing, as it is on the
                    // success path.
                    transaction.Rollback();
                    Log.LogError(ex, "ImportRefLienOrganismeInventaire()");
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
            // A null Value counts as a parameter with no value supplied in ADO.NET, so null is
            // sent as DBNull.Value to store SQL NULL.
            param.Value = value ?? DBNull.Value;
            command.Parameters.Add(param);
        }
    }
}
