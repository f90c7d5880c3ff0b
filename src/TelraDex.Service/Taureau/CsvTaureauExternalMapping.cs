/*
 * Maps rows of an external CSV import onto Taureau entities by column position. Only column 0, the
 * country, goes through a converter, which is built on the given dictionary.
 */
using TelraDex.Entity;
using System.Collections.Generic;
using TinyCsvParser.Mapping;

namespace TelraDex.Service.Taureau
{
    /// <summary>
    /// Mapping pour un import depuis la vse externe.
    /// </summary>
    internal class CsvTaureauExternalMapping : CsvMapping<Entity.Taureau>
    {
        public CsvTaureauExternalMapping(Dictionary<string, string> paysDictionary)
            : base()
        {
            // Indexes are zero-based and fixed, so adding or removing a column in the file shifts
            // every property below.
            MapProperty(0, x => x.PaysId, new CodeIdConverter(paysDictionary));
            MapProperty(1, x => x.NumeroOfficiel);
            MapProperty(2, x => x.NumeroTravail);
            MapProperty(3, x => x.Nom);
            MapProperty(4, x => x.Race);
        }
    }
}
