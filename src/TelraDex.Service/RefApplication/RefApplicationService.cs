/*
 * Exports and imports RefApplication rows as semicolon-separated lines of Id, Code, Valeur and
 * DateMaj. Export runs raw SQL on the context's connection and buffers the lines in a memory
 * stream. Import parses text with TinyCsvParser and splits lines on Environment.NewLine, the
 * separator AppendLine writes, so exported text can be read back.
 */
using TelraDex.Db;
using TelraDex.Dto;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TinyCsvParser;
using TinyCsvParser.Mapping;
using TinyCsvParser.Tokenizer;

namespace TelraDex.Service.RefApplication
{
    public class RefApplicationService : BaseService, IRefApplicationService
    {
        public RefApplicationService(TelraDexContext db, ILoggerProvider logProvider) : base(db, typeof(RefApplicationService), logProvider)
        {
        }

        public async Task<Stream> Export(DateTime? dateMaj)
        {
            try
            {
                // The raw command runs on the context's connection, which must be open; the
                // connection is closed on both the success and the error path.
                db.Database.OpenConnection();
                // The database joins each row into one semicolon-separated string, which the
                // reader returns as column 0.
                var query = @"select concat(Id,"";"",Code,"";"",Valeur,"";"",DateMaj) from RefApplication";
                StringBuilder rows = new StringBuilder();
                using (var command = db.Database.GetDbConnection().CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.Text;
                    // The date filter is inclusive, so a row whose DateMaj equals dateMaj is
                    // exported; a null date exports every row.
                    if (dateMaj != null)
                    {
                        string paramName = "@DateMaj";
                        query += " where DateMaj >= " + paramName;
                        var param = command.CreateParameter();
                        param.DbType = System.Data.DbType.DateTime;
                        param.ParameterName = paramName;
                        param.Value = dateMaj.Value;
                        command.Parameters.Add(param);
                    }
                    command.CommandText = query;
                    using (var rd = await command.ExecuteReaderAsync())
                    {
                        while (await rd.ReadAsync())
                        {
                            rows.AppendLine(rd[0].ToString());
                        }
                    }
                }
                db.Database.CloseConnection();
                var res = rows.ToString();
                var ms = new MemoryStream();
                var writer = new StreamWriter(ms);
                writer.Write(res);
                // Flush pushes the buffered text into the stream, and rewinding to position 0 lets
                // the caller read from the start. Disposing the writer would also close the
                // stream.
                writer.Flush();
                ms.Position = 0;
                return ms;
            }
            catch (Exception e)
            {
                // Failures are logged and yield null rather than an exception, so callers must
                // check for null.
                db.Database.CloseConnection();
                Log.LogError(e, "Export()");
            }
            return null;
        }

        public IEnumerable<TelraDex.Entity.RefApplication> ImportCsvIntoPreferences(string csv)
        {
            var tokenizer = new StringSplitTokenizer(new[] { ';' }, true);
            // False means no header line is skipped, so the first line is read as data; ';' splits
            // the columns.
            var _csvParserOptions = new CsvParserOptions(false, tokenizer);
            var _csvMapper = new CsvApplicationExternalMapping();
            var _csvParser = new CsvParser<TelraDex.Entity.RefApplication>(_csvParserOptions, _csvMapper);

            var _csvReaderOptions = new CsvReaderOptions(new[] { Environment.NewLine });
            var lignes = _csvParser.ReadFromString(_csvReaderOptions, csv).ToList();

            VerifierLignesCsv(lignes);

            // Code and Valeur lose surrounding spaces; Id and DateMaj are kept as parsed.
            return lignes.Select(o => new TelraDex.Entity.RefApplication() { Id = o.Result.Id, DateMaj = o.Result.DateMaj, Code = o.Result.Code.Trim(), Valeur = o.Result.Valeur.Trim() }).ToList();
        }
    }

    /// <summary>
    /// Reads only Id, Code and Valeur into the string-only RefApplicationInventaire, with no
    /// DateMaj column.
    /// </summary>
    internal class CsvApplicationMapping : CsvMapping<RefApplicationInventaire>
    {
        public CsvApplicationMapping() : base()
        {
            MapProperty(0, x => x.Id);
            MapProperty(1, x => x.Code);
            MapProperty(2, x => x.Valeur);
        }
    }

    /// <summary>
    /// Columns 0 to 3 are Id, Code, Valeur and DateMaj, the same order Export writes them in.
    /// </summary>
    internal class CsvApplicationExternalMapping : CsvMapping<TelraDex.Entity.RefApplication>
    {
        public CsvApplicationExternalMapping() : base()
        {
            MapProperty(0, x => x.Id);
            MapProperty(1, x => x.Code);
            MapProperty(2, x => x.Valeur);
            MapProperty(3, x => x.DateMaj);
        }
    }

    internal class RefApplicationInventaire
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Valeur { get; set; }
    }
}
