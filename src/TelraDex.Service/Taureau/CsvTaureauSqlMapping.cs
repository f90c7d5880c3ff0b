/*
 * Maps a nine-column CSV export of Taureau rows, including Id and DateMaj, onto the entity by
 * position. Column 8 alone uses BooleanNullConverter.
 */
using TelraDex.Entity;
using TinyCsvParser.Mapping;

namespace TelraDex.Service.Taureau
{
    internal class CsvTaureauSqlMapping : CsvMapping<Entity.Taureau>
    {
        public CsvTaureauSqlMapping()
            : base()
        {
            MapProperty(0, x => x.Id);
            MapProperty(1, x => x.DateMaj);
            MapProperty(2, x => x.Nom);
            MapProperty(3, x => x.NumeroOfficiel);
            MapProperty(4, x => x.NumeroTravail);
            // PaysId is mapped directly with no dictionary lookup, unlike the two import mappings.
            MapProperty(5, x => x.PaysId);
            MapProperty(6, x => x.PaysUtilisationId);
            MapProperty(7, x => x.Race);
            MapProperty(8, x => x.Local, new BooleanNullConverter());
        }
    }
}
